namespace PELDERIX.Library.DataAccess
{
using System;
using System.Data;
using System.Data.Common;
	/// <summary>
	/// 呼叫SQL語法的參數與資料
	/// </summary>
	struct RunSQLList
	{
		/// <summary>
		/// 執行 SQL string
		/// </summary>
		internal String SQL;
		/// <summary>
		/// 執行 SQL 語法的參數陣列
		/// </summary>
		internal IDataParameter[] Parameters;

		/// <summary>
		/// 如果值為 True，表示參數集合不為 Nothing，且﹝Parameters﹞有資料，反之價法
		/// </summary>
		internal bool IsUseParameters;


		/// <summary>
		/// 建立呼叫SQL語法的參數與資料
		/// </summary>
		/// <param name="SQL">執行 SQL string</param>
		/// <param name="Parameters">執行 SQL 語法的參數陣列</param>
		internal RunSQLList(string SQL,IDataParameter[] Parameters)
		{
			this.SQL=SQL;
			// The array reference is kept as passed, so later edits to that array show through
			// here.
			this.Parameters=Parameters;
			// Only a null array gives false; an empty non-null array still sets IsUseParameters
			// true.
			if (Parameters!=null)
			{
				this.IsUseParameters=true;
			}
			else
			{
				this.IsUseParameters=false;
			}
		}
	}
}
