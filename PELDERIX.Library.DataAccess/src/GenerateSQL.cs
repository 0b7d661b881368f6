namespace PELDERIX.Library.DataAccess
{
using System;
using System.Data.Common;
using System.Data;
using System.Text;
using System.Collections;
	/// <summary>
	/// 自動產生 SQL 字串
	/// </summary>
	public class GenerateSQL
	{
		/// <summary>
		/// 產生 insert into DbTableName (Column,...) values(Value,...) 語法
		/// </summary>
		/// <param name="DbTableName">Table Name</param>
		/// <param name="Parameters">產生語法的參數集合</param>
		/// <returns>insert into 語法</returns>
		public static string GenerateInsertSQL(string DbTableName, IDataParameter[] Parameters)
		{
			StringBuilder SQL=new StringBuilder();
			string RowList="";
			string ValueList="";

			SQL.AppendFormat("insert into {0}",DbTableName);

			if (Parameters.Length>0)
			{
				foreach(IDataParameter Row in Parameters)
				{
					RowList += Row.ParameterName.Replace("@","")+",";
					ValueList += Row.ParameterName + ",";
				}

				//把最後一個逗號移除
				RowList=RowList.Remove(RowList.Length-1);
				//把最後一個逗號移除
				ValueList=ValueList.Remove(ValueList.Length-1);

				SQL.AppendFormat("({0}) values({1})",RowList,ValueList);
			}

			System.Console.WriteLine("GenerateInsertSQL="+SQL);
			return SQL.ToString();
		}


		/// <summary>
		/// 產生 update TableName set Row = Value,Row2 = Value2 from 語法
		/// </summary>
		/// <param name="DbTableName">Table Name</param>
		/// <param name="Parameters">產生語法的參數集合</param>
		/// <returns>update from 語法</returns>
		public static string GenerateUpdateSQL(string DbTableName, IDataParameter[] Parameters, int EndIndex)
		{
			StringBuilder SQL=new StringBuilder();
			string RowList="";
			string ValueList="";

			SQL.AppendFormat("update {0}",DbTableName);


			if (Parameters.Length>0)
			{
				SQL.AppendFormat(" set ");
				for(int Indx=0; Indx<EndIndex; Indx++)
				{
					System.Data.IDataParameter Row = Parameters[Indx];
					RowList += Row.ParameterName.Replace("@","")+",";
					ValueList += Row.ParameterName + ",";
					SQL.AppendFormat(" {0} = {1},",Row.ParameterName.Replace("@",""), Row.ParameterName);
				}

				//把最後一個逗號移除
				SQL.Remove(SQL.Length-1,1);
			}

			System.Console.WriteLine("GenerateUpdateSQL="+SQL);
			return SQL.ToString();
		}


		/// <summary>
		/// 產生異動資料用的 SQL 與該參數集合
		/// </summary>
		/// <param name="DbTableName">Table Name</param>
		/// <param name="RowData">datatable.row</param>
		/// <param name="DbProviderName">Provider.Name(System.Data.SqlClient)</param>
		/// <param name="SQL">UPDATE SQL</param>
		/// <returns></returns>
		public static  System.Data.Common.DbParameter[] GenerateUpdate(string DbTableName, DataRow RowData, string DbProviderName, ref string SQL)
		{
			ArrayList ParameterList=null;
			ArrayList Where=null;
			System.Data.Common.DbParameter[] Parameters=null;
			if (RowData!=null)
			{
				ParameterList=new ArrayList();
				Where=new ArrayList();
				for (int Indx=0; Indx<RowData.Table.Columns.Count; Indx++)
				{
					if (!RowData.Table.Columns[Indx].AutoIncrement)
					{
						System.Data.Common.DbParameter Parameter = CreateDbParameter(DbProviderName);
						Parameter.ParameterName="@"+ RowData.Table.Columns[Indx];
						Parameter.Value = RowData[Indx];
						ParameterList.Add(Parameter);
					}

					if (RowData.Table.Columns[Indx].Unique)
					{
						System.Data.Common.DbParameter Parameter = CreateDbParameter(DbProviderName);
						Parameter.ParameterName="@"+ RowData.Table.Columns[Indx];
						Parameter.Value = RowData[Indx];
						Where.Add(Parameter);
					}
				}

				SQL="";
				Parameters=(System.Data.Common.DbParameter[])ParameterList.ToArray(typeof(System.Data.Common.DbParameter)) ;
				System.Data.Common.DbParameter[] WhereParameters = (System.Data.Common.DbParameter[])Where.ToArray(typeof(System.Data.Common.DbParameter));
				SQL = GenerateUpdateWhereSQL(DbTableName, Parameters, WhereParameters);
				// The SET values first, then the WHERE values, in the order of the SQL's placeholders.
				ParameterList.AddRange(WhereParameters);
				Parameters=(System.Data.Common.DbParameter[])ParameterList.ToArray(typeof(System.Data.Common.DbParameter));
			}

			return Parameters;
		}

		/// <summary>
		/// 產生 update 語法
		/// </summary>
		/// <param name="DbTableName">Table Name</param>
		/// <param name="Parameters">Update Table data</param>
		/// <param name="WhereParameters">Update where condition</param>
		/// <returns>update Table set x=1 where y=2 </returns>
		public static string GenerateUpdateWhereSQL(string DbTableName, IDataParameter[] Parameters, IDataParameter[] WhereParameters)
		{
			string SQL = GenerateUpdateSQL(DbTableName, Parameters, Parameters.Length);
			if (WhereParameters!=null && WhereParameters.Length>0)
			{
				SQL=SQL + " where " + GenerateCondition(WhereParameters);
			}
			return SQL;
		}



		/// <summary>
		/// 產生 update 語法
		/// </summary>
		/// <param name="DbTableName">Table Name</param>
		/// <param name="Parameters">Update Table data</param>
		/// <param name="WhereIndx">WhereIndex = 0 (Parameter Index) 以後的參數會拿來當 where condition</param>
		/// <returns>update Table set x=1 where y=2 </returns>
		public static string GenerateUpdateWhereSQL(string DbTableName, IDataParameter[] Parameters, int WhereIndx)
		{
			string SQL = GenerateUpdateSQL(DbTableName, Parameters, WhereIndx);
			if (Parameters.Length > WhereIndx)
			{
				System.Data.Common.DbParameter[] WhereParameters;
				WhereParameters= new System.Data.Common.DbParameter[Parameters.Length-WhereIndx];
				Array.Copy(Parameters, WhereIndx, WhereParameters, 0, WhereParameters.Length);
			    SQL=SQL + " where " + GenerateCondition(WhereParameters);
			}
			return SQL;
		}


		/// <summary>
		/// 產生 delete 語法
		/// </summary>
		/// <param name="DbTableName">Table Name</param>
		/// <param name="Parameters">delete where condition</param>
		/// <returns>delete from Table where x=1</returns>
		public static string GenerateDeleteSQL(string DbTableName, IDataParameter[] Parameters)
		{
			string SQL= string.Format("delete from {0} where {1} ", DbTableName, GenerateCondition(Parameters));
			System.Console.WriteLine("GenerateDeleteSQL SQL="+SQL.ToString());
			return SQL;
		}



		/// <summary>
		/// 產生 select [DisplayColumn] from where 語法
		/// </summary>
		/// <param name="DbTableName">Table Name</param>
		/// <param name="DisplayColumn">column name</param>
		/// <param name="Parameters">select condition</param>
		/// <returns>select x from Table where y=z</returns>
		public static string GenerateSelectSQL(string DbTableName, string DisplayColumn, IDataParameter[] Parameters)
		{
			string SQL= string.Format("select {0} from {1} where {2} ", DisplayColumn, DbTableName, GenerateCondition(Parameters));
			System.Console.WriteLine("GenerateDeleteSQL SQL="+SQL.ToString());
			return SQL;
		}


		/// <summary>
		/// 建立  DbParameter 參數
		/// </summary>
		/// <param name="DbProviderName">Provider.Name(System.Data.SqlClient)</param>
		/// <returns>DbParameter</returns>
		private static DbParameter CreateDbParameter(string DbProviderName)
		{
			DbParameter NewDbPamameter;
			DbProviderFactory dbFactory = DbProviderFactories.GetFactory(DbProviderName);
			NewDbPamameter = dbFactory.CreateParameter();

			return NewDbPamameter;
		}


		/// <summary>
		/// 依資料表的columns , 其values 產生 Parameter
		/// </summary>
		/// <param name="Info">DataTable</param>
		/// <param name="DbProviderName">Provider name</param>
		/// <returns>ArrayList IDataParameter</returns>
		public static ArrayList GenerateParameter(DataTable Info, string DbProviderName)
		{
			ArrayList ParameterList=null;
			if (Info.Rows.Count>0)
			{
				DataRow RowData= Info.Rows[0];
				ParameterList = GenerateParameter(RowData, DbProviderName);
			}
			return ParameterList;
		}



		/// <summary>
		/// 依資料列的columns , 其values 產生  IDataParameter 參數
		/// </summary>
		/// <param name="RowData">datatable.row</param>
		/// <param name="DbProviderName">Provider.Name(System.Data.SqlClient)</param>
		/// <returns>ArrayList IDataParameter</returns>
		public static ArrayList GenerateParameter( DataRow RowData, string DbProviderName)
		{
			return GenerateParameter(RowData, DbProviderName, false);
		}


		/// <summary>
		/// 依資料列的columns , 其values 產生 IDataParameter 參數
		/// </summary>
		/// <param name="RowData">datatable.row</param>
		/// <param name="DbProviderName">Provider.Name(System.Data.SqlClient)</param>
		/// <param name="IsAutoIncrementAdd">True is AutoIncrement column</param>
		/// <returns>ArrayList IDataParameter</returns>
		public static ArrayList GenerateParameter( DataRow RowData, string DbProviderName, bool IsAutoIncrementAdd)
		{
			ArrayList List=null;
			if (RowData!=null)
			{
				List=new ArrayList();
				for (int Indx=0; Indx<RowData.Table.Columns.Count; Indx++)
				{
					if (!(RowData.Table.Columns[Indx].AutoIncrement && !IsAutoIncrementAdd))
					{
						System.Data.Common.DbParameter Parameter = CreateDbParameter(DbProviderName);
						Parameter.ParameterName="@"+ RowData.Table.Columns[Indx];
						Parameter.Value = RowData[Indx];
						List.Add(Parameter);
					}
				}
			}
			return List;
		}


		/// <summary>
		/// 產生 where 的條件 , Field condition = "FieldValue" and Field condition = "FieldValue" ...
		/// 可用在 Select , Delete
		/// </summary>
		/// <param name="SelectConditionList">FieldCondition vector</param>
		/// <returns></returns>
		public static string GenerateCondition(FieldCondition[] SelectConditionList)
		{
			StringBuilder WhereList=new StringBuilder();

			foreach (FieldCondition FieldNameList in SelectConditionList)		
			{
				if (WhereList.Length > 0)
				{
					WhereList.Append(" and");
				}
				if (FieldNameList.AddQuote)
				{
					string QuotedKeyWord = FieldNameList.KeyWord == null ? null : FieldNameList.KeyWord.Replace("'", "''");
					WhereList.AppendFormat(" {0} {1} '{2}'",FieldNameList.FieldName,FieldNameList.Filter,QuotedKeyWord);
				}
				else
				{
					WhereList.AppendFormat(" {0} {1} {2}",FieldNameList.FieldName,FieldNameList.Filter,FieldNameList.KeyWord);
				}
			}

			return WhereList.ToString();
		}



		/// <summary>
		///  產生 where = 的條件 , Field = "FieldValue" and Field2 = "FieldValue" ...
		/// 可用在 Select , Delete
		/// </summary>
		/// <param name="SelectConditionList">FieldCondition vector</param>
		/// <param name="DbProviderName">Provider.Name(System.Data.SqlClient)</param>
		/// <param name="SQLCondition">Field = "FieldValue" and Field2 = "FieldValue" ...</param>
		/// <returns>產生 where 的條件 IDataParameter Vertor</returns>
		public static System.Data.Common.DbParameter[] GenerateConditionParameters(FieldCondition[] SelectConditionList,  string DbProviderName, ref string SQLCondition)
		{

			StringBuilder WhereList=new StringBuilder();
			ArrayList Parameters = new ArrayList();

			DbProviderFactory dbFactory = DbProviderFactories.GetFactory(DbProviderName);

			foreach (FieldCondition FieldNameList in SelectConditionList)		
			{
				WhereList.AppendFormat("{0} {1} {2} and ",FieldNameList.FieldName,FieldNameList.Filter,"@"+FieldNameList.FieldName);
				System.Data.Common.DbParameter SQLParameter =dbFactory.CreateParameter();
				SQLParameter.ParameterName="@"+ FieldNameList.FieldName;
				SQLParameter.Value = FieldNameList.KeyWord;
				Parameters.Add(SQLParameter);
			}

			if (WhereList.Length >0)
			{
				WhereList=WhereList.Remove(WhereList.Length-5,4);
			}
			System.Data.Common.DbParameter[] Parameter=new System.Data.Common.DbParameter[Parameters.Count];
			Parameters.CopyTo(Parameter);

			SQLCondition = WhereList.ToString();
			System.Console.WriteLine("GenerateCondition SQL="+WhereList);
			return Parameter;
		}


		/// <summary>
		/// 產生 where = 的條件 , Field = @Field
		/// </summary>
		/// <param name="Parameters">IDataParameter</param>
		/// <returns>Field = @Field and Field2 = @Field2</returns>
		public static string GenerateCondition(IDataParameter[] Parameters)
		{
			StringBuilder WhereList=new StringBuilder();
			int Indx;
			foreach (System.Data.IDataParameter NameList in Parameters )
			{
				Indx = NameList.ParameterName.IndexOf(",");
				if (Indx >= 0)
				{
					WhereList.AppendFormat("{0} {1} {2} and ",NameList.ParameterName.Substring(1,Indx-1),NameList.ParameterName.Substring(Indx+1),NameList.ParameterName.Substring(0,Indx));
					NameList.ParameterName = NameList.ParameterName.Substring(0,Indx);
				}
				else
				{
				  WhereList.AppendFormat("{0} = {1} and ",NameList.ParameterName.Replace("@",""),NameList.ParameterName);
				}
			}

			if (WhereList.Length >0)
			{
				WhereList=WhereList.Remove(WhereList.Length-5,4);
			}

			System.Console.WriteLine("GenerateCondition SQL="+WhereList);
			return WhereList.ToString();
		}
	}
}
