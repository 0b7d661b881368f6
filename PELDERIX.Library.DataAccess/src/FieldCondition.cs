namespace PELDERIX.Library.DataAccess
{
	/// <summary>
	/// DataTable查詢時的條件格式
	/// </summary>
	public struct FieldCondition
	{
		/// <summary>
		/// 欄位名稱
		/// </summary>
		public string FieldName;
		/// <summary>
		/// 查詢條件(=,&lt;,&gt;,&lt;&gt;...)
		/// </summary>
		public string Filter;
		/// <summary>
		/// 查詢的關鍵字
		/// </summary>
		public string KeyWord;
		/// <summary>
		/// 是否自動加上單引號(')
		/// </summary>
		public bool AddQuote;



		/// <summary>
		/// Parameters share the field names, so each assignment needs this.; a struct constructor
		/// must set all four fields.
		/// </summary>
		public FieldCondition(string FieldName,string Filter,string KeyWord,bool AddQuote)
		{
			this.FieldName=FieldName;
			this.Filter=Filter;
			this.KeyWord=KeyWord;
			this.AddQuote = AddQuote;
		}

	}
}
