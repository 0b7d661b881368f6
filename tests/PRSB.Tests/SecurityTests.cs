/*
 * Checks the string cipher, the password rules loaded from Data/PasswordRule.xml, and the outcomes
 * of the login check. The test constructor points the library's app setting at the rules file,
 * clears PasswordRule's ConfigureTemp field and calls Init, so every test reads the rules from
 * that file. Settings.Set changes the setting by editing the Configuration object cached inside
 * ConfigurationManager and then reads it back through AppSettings.
 */
using System;
using System.Configuration;
using System.Data;
using System.Reflection;
using PELDERIX.Library.Security;
using PELDERIX.POST.Security;
using Xunit;

namespace PRSB.Tests
{
    /// <summary>EnDecrypt, PasswordRule and ValidateUser, with the rules of Data/PasswordRule.xml.</summary>
    public class SecurityTests
    {
        public SecurityTests()
        {
            Settings.Set("PELDERIX_Library_Security", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "PasswordRule.xml"));
            // ConfigureTemp is private static, so it is set to null through reflection before Init
            // runs with the path just set.
            typeof(PasswordRule).GetField("ConfigureTemp", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            PasswordRule.Init();
        }

        [Fact]
        public void EncryptionRoundTripsAndSecurityV1IsTheSameCipher()
        {
            string secret = EnDecrypt.Encrypt("Provider=x;Data Source=薪資.mdb");
            Assert.NotEqual("Provider=x;Data Source=薪資.mdb", secret);
            Assert.Equal("Provider=x;Data Source=薪資.mdb", SecurityV1.Decrypt(secret));
            Assert.Equal(secret, SecurityV1.Encrypt("Provider=x;Data Source=薪資.mdb"));
        }

        [Fact]
        public void PasswordRuleFromTheSettingsFile()
        {
            // As these asserts read the file's rules, a password is 4 to 8 characters long, needs
            // a capital letter, and is rejected if it holds '!' or a non-ASCII character.
            Assert.Equal(8, PasswordRule.MaxLen);
            Assert.Contains("需同時具有大小寫字母", PasswordRule.RuleMsg);
            Assert.Contains("密碼長度不得少於 4 個字元", PasswordRule.RuleMsg);
            Assert.True(PasswordRule.ValidatePassword("Ab12"));
            Assert.False(PasswordRule.ValidatePassword("ab12"));      // no capital letter
            Assert.False(PasswordRule.ValidatePassword("Ab1"));       // too short
            Assert.False(PasswordRule.ValidatePassword("Ab12345678")); // too long
            Assert.False(PasswordRule.ValidatePassword("Ab1!"));      // special characters not accepted
            Assert.False(PasswordRule.ValidatePassword("Ab1密"));     // nor what lies beyond them

            // Special characters required, letters not accepted: a letter is no special character.
            typeof(PasswordRule).GetField("IsAcceptMixData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // The test needs both private fields set before "12#4" passes and "12a4" fails.
            typeof(PasswordRule).GetField("IsAcceptSpecialCharData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, (byte)2);
            Assert.True(PasswordRule.ValidatePassword("12#4"));
            Assert.False(PasswordRule.ValidatePassword("12a4"));

            // IsRepeat must find "Old1" from its encrypted form in PWD1, and the DBNull in PWD2
            // must neither throw nor count as a match.
            DataTable history = new DataTable();
            history.Columns.Add("PWD1");
            history.Columns.Add("PWD2");
            DataRow user = history.Rows.Add(EnDecrypt.Encrypt("Old1"), DBNull.Value);
            Assert.True(PasswordRule.IsRepeat(user, "Old1"));
            Assert.False(PasswordRule.IsRepeat(user, "New1"));
        }

        [Fact]
        public void CheckLoginOutcomes()
        {
            string stored = ValidateUser.GetEncryptPassword("Ab12", false);
            DateTime today = DateTime.Today;
            // Four errors give IsLock even with the right password, so the lock check comes before
            // the password check; three errors on the last line still give Ok.
            Assert.Equal(LoginStatus.IsLock, ValidateUser.CheckLogin(stored, "Ab12", today, 4, 1));
            Assert.Equal(LoginStatus.PasswordError, ValidateUser.CheckLogin(stored, "Zz99", today, 0, 1));
            // With a login count of 0 and the right password, the result is FirstLogin.
            Assert.Equal(LoginStatus.FirstLogin, ValidateUser.CheckLogin(stored, "Ab12", today, 0, 0));
            string initial = ValidateUser.GetEncryptPassword("", true);
            // The value stored for an empty password with the flag set matches "Init1234" and is
            // reported as IsDefaultPassword.
            Assert.Equal(LoginStatus.IsDefaultPassword, ValidateUser.CheckLogin(initial, "Init1234", today, 0, 1));
            // The age limit lies between the two dates: 91 days old gives IsExpire, and 90 days
            // old still gives Ok.
            Assert.Equal(LoginStatus.IsExpire, ValidateUser.CheckLogin(stored, "Ab12", today.AddDays(-91), 0, 1));
            Assert.Equal(LoginStatus.Ok, ValidateUser.CheckLogin(stored, "Ab12", today.AddDays(-90), 3, 1));

            DataTable users = new DataTable();
            foreach (string column in new[] { "PWD", "PWD_MODIFY_DATE", "Error_Num", "Login_NUM" }) users.Columns.Add(column);
            // The DataRow overload reads the columns by these names, from string values, with the
            // date written as yyyy/MM/dd.
            DataRow row = users.Rows.Add(stored, today.ToString("yyyy/MM/dd"), "0", "5");
            Assert.Equal(LoginStatus.Ok, ValidateUser.CheckLogin(row, "Ab12"));
        }
    }

    /// <summary>Test-side access to settings that the program changes at run time.</summary>
    static class Settings
    {
        /// <summary>
        /// Mono builds ConfigurationManager.AppSettings anew from its cached Configuration on each
        /// read, so a test changes that Configuration's appSettings section.
        /// </summary>
        public static void Set(string key, string value)
        {
            Assert.NotNull(ConfigurationManager.AppSettings);
            // Searches the private static fields for the internal config system, then searches
            // that object's private fields for any Configuration, and replaces the key in each one
            // found.
            foreach (FieldInfo systemField in typeof(ConfigurationManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                object system = systemField.GetValue(null);
                if (!(system is System.Configuration.Internal.IInternalConfigSystem)) continue;
                foreach (FieldInfo field in system.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    var config = field.GetValue(system) as Configuration;
                    if (config == null) continue;
                    config.AppSettings.Settings.Remove(key);
                    config.AppSettings.Settings.Add(key, value);
                }
            }
            // Confirms that the public AppSettings view now returns the new value.
            Assert.Equal(value, ConfigurationManager.AppSettings[key]);
        }
    }
}
