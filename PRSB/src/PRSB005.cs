/*
 * Main menu shown after login: each button opens one work window, and the static Win flags,
 * checked and set through Opening, keep a second copy of a window from opening until that window
 * clears its flag. Button_Click picks the action from the clicked button's Name. SetReturnValue
 * lets PRSB215 and PRSB310 ask for PRSB310 to be opened again. Closing the menu, including through
 * the logout button, reports back to the login form and shows it again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PRSB.Library;

//PRSB005：主選單
//目的：登入後選擇各項作業，登出後回到登入畫面。
namespace PRSB
{
    /// <summary>
    /// 主選單：每個作業視窗同時只開一個，Win 旗標在視窗開啟期間為 true，由各視窗關閉時清除。
    /// </summary>
    public class PRSB005 : Form
    {
        /// <summary>
        /// Static, so each flag holds across every menu instance in the process; PRSB501 clears
        /// Win501 in its FormClosed handler and on its exit button.
        /// </summary>
        public static bool Win201;
        public static bool Win205;
        public static bool Win215;
        public static bool Win310;
        public static bool Win501;
        public static bool Win510;

        /// <summary>
        /// Login form passed in by the constructor; FormClosed calls it back and shows it again.
        /// </summary>
        private PRSB001 login;
        private Label label1;
        private Button btnBatch;
        private Button btnMulti;
        private Button btnSingle;
        private Button btn205;
        private Button btn215;
        private Button btn310;
        private Button btn501;
        private Button btn510;
        private Button btnLogout;

        public PRSB005(PRSB001 login)
        {
            this.login = login;
            InitializeComponent();
        }

        private void Button_Click(object sender, EventArgs e)
        {
            // Cases match the Name given to each button in NewMenuButton, so a renamed button
            // needs its case renamed here too.
            switch (((Button)sender).Name)
            {
                case "btnBatch":
                    // The three salary buttons share one window and one flag, Win201; the argument
                    // only picks which tab the window opens on.
                    OpenPRSB201(0);
                    break;
                case "btnMulti":
                    OpenPRSB201(1);
                    break;
                case "btnSingle":
                    OpenPRSB201(2);
                    break;
                case "btn205":
                    if (Opening(ref Win205)) new PRSB205().Show();
                    break;
                case "btn215":
                    // PRSB215 and PRSB310 receive this menu so they can call SetReturnValue when
                    // they finish.
                    if (Opening(ref Win215)) new PRSB215(this).Show();
                    break;
                case "btn310":
                    OpenPRSB310();
                    break;
                case "btn501":
                    if (Opening(ref Win501)) new PRSB501().Show();
                    break;
                case "btn510":
                    if (Opening(ref Win510)) new PRSB510().Show();
                    break;
                case "btnLogout":
                    // Close raises FormClosed, which hands control back to the login form.
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// 視窗已開啟時不再開第二個
        /// </summary>
        private bool Opening(ref bool isOpen)
        {
            // On true the flag is left as it is and the caller opens nothing; otherwise the flag
            // is set before the window is even created, so the caller must open the window
            // whenever this returns true.
            if (isOpen)
            {
                PRSB_LIB.ShowMessage("此作業視窗已開啟");
                return false;
            }
            isOpen = true;
            return true;
        }

        private void OpenPRSB201(int tabIndex)
        {
            if (Opening(ref Win201))
            {
                PRSB201 f = new PRSB201(this);
                // The tab is set before Show, so the window is displayed on the requested tab.
                f.TabControlSelectedIndex = tabIndex;
                f.Show();
            }
        }

        private void OpenPRSB310()
        {
            if (Opening(ref Win310)) new PRSB310(this).Show();
        }

        /// <summary>
        /// 根據傳回參數接續下一個作業
        /// </summary>
        /// <param name="caller">呼叫傳回的畫面</param>
        /// <param name="argVal">傳回參數值陣列</param>
        public void SetReturnValue(string caller, string[] argVal)
        {
            // Callers are matched by their name string; any other caller name does nothing.
            switch (caller)
            {
                case "PRSB215":
                case "PRSB310":
                    // 接續「列印薪存團體戶存款單」；待呼叫的視窗關閉並清除旗標後再開啟
                    this.BeginInvoke(new MethodInvoker(OpenPRSB310));
                    break;
            }
        }

        private void PRSB005_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Tells the login form that the menu closed, with no return values, before showing it
            // again.
            login.SetReturnValue("PRSB005", null);
            login.Show();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.btnBatch = NewMenuButton("btnBatch", "每月薪資資料－整批新建", 0);
            this.btnMulti = NewMenuButton("btnMulti", "每月薪資資料－多筆增加", 1);
            this.btnSingle = NewMenuButton("btnSingle", "每月薪資資料－單筆增加", 2);
            this.btn205 = NewMenuButton("btn205", "每月薪資資料匯入匯出", 3);
            this.btn215 = NewMenuButton("btn215", "郵局媒體檔案製作", 4);
            this.btn310 = NewMenuButton("btn310", "委託代存薪資總表列印", 5);
            this.btn501 = NewMenuButton("btn501", "員工基本資料匯入匯出", 6);
            this.btn510 = NewMenuButton("btn510", "檔案回復作業", 7);
            this.btnLogout = NewMenuButton("btnLogout", "登出", 8);
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new Font("標楷體", 24F, FontStyle.Bold, GraphicsUnit.Point, 136);
            this.label1.ForeColor = Color.Teal;
            this.label1.Location = new Point(40, 20);
            this.label1.Name = "label1";
            this.label1.Size = new Size(400, 50);
            this.label1.Text = "郵政薪資轉存系統";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // PRSB005
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(251, 255, 255);
            this.ClientSize = new Size(480, 500);
            this.Controls.Add(this.label1);
            this.Controls.AddRange(new Control[] { btnBatch, btnMulti, btnSingle, btn205, btn215, btn310, btn501, btn510, btnLogout });
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Name = "PRSB005";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "郵政薪資轉存系統_P005";
            this.FormClosed += new FormClosedEventHandler(this.PRSB005_FormClosed);
            this.ResumeLayout(false);
        }

        private Button NewMenuButton(string name, string text, int index)
        {
            Button button = new Button();
            button.BackColor = Color.FromArgb(235, 255, 255);
            // Buttons stack 44 pixels apart from y = 80; the logout button, index 8, sits at 80 +
            // 8 * 44 = 432 and ends at 468, inside the 500-pixel-high client area.
            button.Location = new Point(120, 80 + index * 44);
            button.Name = name;
            button.Size = new Size(240, 36);
            button.TabIndex = index;
            button.Text = text;
            button.UseVisualStyleBackColor = false;
            button.Click += new EventHandler(this.Button_Click);
            return button;
        }
    }
}
