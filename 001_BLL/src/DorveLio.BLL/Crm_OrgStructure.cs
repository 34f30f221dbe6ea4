/*
 * Handles records for an organisation tree (crm_OrgStructure) and the users assigned to each node
 * (crm_OrgStructureEntry) by building SQL text and running it through one shared SqlServerHelper.
 * Node methods insert or update a node after a duplicate check, read a node, delete a node only
 * when it has no children and no entries, and load the data a tree view needs. Entry methods list
 * users not yet in a node, page through a node's entries, bulk-insert users and change or remove
 * entries by comma-separated FEntryID lists. Every list of IDs passes through ToIdList before it
 * is put into SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using DorveLio.Common;

namespace DorveLio.BLL
{
    public class Crm_OrgStructure
    {
        /// <summary>
        /// One helper per instance, used by every method, so each call runs its own statement batch
        /// on it.
        /// </summary>
        private SqlServerHelper dbo = new SqlServerHelper() ;
        
        public object Save(string _action, int FID, int FParentID, int FDepID, int FCreateOrgID,
                        int FType, string FNumber, string FName, string FDescription, int FIsADDept)
        {
            // Only the action "新增" runs this check. A node is a duplicate when another row has the
            // same FParentID, FDepID and FCreateOrgID, and then the message string is returned
            // instead of an ID.
            if (_action == "新增")
            {
                string sql_temp = @"select 1 from crm_OrgStructure where FParentID=" + FParentID + " and FDepID = " + FDepID + " and FCreateOrgID = " + FCreateOrgID;
                if (dbo.GetDataSet(sql_temp).Tables[0].Rows.Count > 0)
                {
                    return "同个组别下已存在该引用编码！";
                }
            }

            string sql = @"";
            // Any action other than "新增" is treated as an update of row FID.
            if (_action == "新增")
            {
                // SCOPE_IDENTITY makes the insert return the new FID, so the caller gets an ID for
                // both actions.
                sql = @"
                insert into crm_OrgStructure(FParentID,FCreateOrgID,FDepID,FTypeID,FNumber,FName,FDescription,FIsADDept)
                values(@FParentID,@FCreateOrgID,@FDepID,@FTypeID,@FNumber,@FName,@FDescription,@FIsADDept)
                SELECT SCOPE_IDENTITY()";
            }
            else
            {
                 sql = @"update crm_OrgStructure set FParentID=@FParentID,FCreateOrgID=@FCreateOrgID,FDepID=@FDepID,FTypeID=@FTypeID,FNumber=@FNumber,
                FName=@FName,FDescription=@FDescription,FIsADDept=@FIsADDept where FID=@FID select @FID";
            }
            
                // All nine parameters are always sent, including @FID on insert where the
                // statement ignores it. FType goes into the FTypeID column.
                SqlParameter[] param1 = new SqlParameter[] {
					new SqlParameter("@FID",  FID) ,                   
					new SqlParameter("@FDepID",  FDepID) ,                   
					new SqlParameter("@FCreateOrgID",  FCreateOrgID) ,                   
					new SqlParameter("@FTypeID", FType),
					new SqlParameter("@FParentID", FParentID),
					new SqlParameter("@FNumber", FNumber),
					new SqlParameter("@FName", FName),
					new SqlParameter("@FDescription", FDescription),
					new SqlParameter("@FIsADDept", FIsADDept)
                };
                return dbo.ExecuteScalar(sql, param1);                            
            
        }
        
        public DataTable GetData(int FID)
        {
           
                // Returns all columns of the one node, or an empty table when FID does not exist.
                string sql = @"select * from crm_OrgStructure where FID=" + FID;
                return dbo.ExecuteQuery(sql);                            
            
        }

        public string Delete(int FID, string FName)
        {
            List<string> list = new List<string>();
            // Two result sets come back: Tables[0] holds child nodes and Tables[1] holds assigned
            // entries for this node.
            string sql = @"select 1 from crm_OrgStructure where FParentID=" + FID;
            sql += Environment.NewLine + "select 1 from crm_OrgStructureEntry where FID=" + FID;
            DataSet ds = dbo.GetDataSet(sql);
            if (ds.Tables[0].Rows.Count > 0) { list.Add("【" + FName + "】下已有" + ds.Tables[0].Rows.Count + "条组别数据，不允许删除。"); }
            if (ds.Tables[1].Rows.Count > 0) { list.Add("【" + FName + "】下已有" + ds.Tables[1].Rows.Count + "条明细数据，不允许删除。"); }

            // If either check found rows, nothing is deleted and the joined messages are returned,
            // e.g. 3 children gives one message with the count 3.
            if (list.Count() > 0)
            {
                return Method.ToListString(list);
            }

            Dictionary<object[], SqlParameter[]> dic = new Dictionary<object[], SqlParameter[]>();
            string sql1 = "DELETE crm_OrgStructure WHERE FID=@FID";
            SqlParameter[] param1 = {new SqlParameter("@FID", FID)};
            // The key pairs a fresh Guid with the statement text, and the value holds its
            // parameters.
            dic.Add(new object[] { Guid.NewGuid(), sql1 }, param1);
            return dbo.ExecuteSqlTranParas(dic);
        }

        public DataSet GetTreeData()
        {
            // The union adds a root row FID 0 with FParentID -1, so every top-level node
            // (FParentID 0) hangs under it.
            string sql = @"select FID,FParentID,FCreateOrgID,FName,FName+'('+FNumber+')' as FNameNumber,FDepID,FCreateOrgID,FIsADDept
            from crm_OrgStructure union select 0,-1,0,'全部','全部',0,0,1";
            // The batch returns four tables in order: tree nodes, type items filtered by FBillID
            // 23 and FKey 1011, org groups, departments.
            sql += @"select tt.FID,tt.FNumber,tt.FName from t_SubMessage tt
            inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
            where t1.FBillID=23 and t1.FKey=1011 order by FID";
            sql += Environment.NewLine + "select * from t_OrgGroup";
            sql += Environment.NewLine + "select * from t_Department";
            return dbo.GetDataSet(sql);
        }

        public DataTable GetUserEmp(int FID)
        {
            // Lists users that have an employee record and are not yet entries of node FID. FRn
            // numbers them by employee FNumber, and FPosition and Superior are always empty.
            string sql = @"select row_number() over(order by t1.FNumber) as FRn,t2.FID,t1.FNumber,t1.FName,t2.FEmail,t1.FPhone,t2.FMobilePhone,t3.FName as FCompany,t4.FName as FDepName,'' as FPosition,'' as Superior
            from t_Emp t1
            inner join t_User t2 on t1.FID = t2.FEmpID
            left join t_OrgGroup t3 on t1.FUseOrgID = t3.FID
            left join t_Department t4 on t1.FDepartmentID = t4.FID
            where t2.FID not in (select FUserID from crm_OrgStructureEntry where FID = " + FID + ")";
            return dbo.ExecuteQuery(sql);
        }
      
			public DataSet GetOrgStructureEntry(int FID,int PageIndex,int PageSize)
			{
				// Rows go into #TableList with FRn ordered by FEntryID so the page and the total
				// can both be read from it. The three flags become '是' or '否' text.
				string sql = @"select row_number() over(order by t2.FEntryID) as FRn,t2.FID,t8.FNumber,t8.FName,t8.FEmail,t8.FPhone,t8.FMobilePhone,t2.FUserID,
            t3.FName as FCompany,t5.FName as FDepName,t7.FName as FPositionName,t6.FName as FSupEmpName,t2.FEntryID,
            case when FDepAdmin = 1 then '是' else '否' end as FDepAdmin,
            case when FExeDirector = 1 then '是' else '否' end as FExeDirector,
            case when FTecDirector = 1 then '是' else '否' end as FTecDirector
            into #TableList from t_User t1
            inner join t_Emp t8 on t1.FEmpID = t8.FID
            inner join crm_OrgStructureEntry t2 on t1.FID = t2.FUserID
            left join t_OrgGroup t3 on t8.FUseOrgID = t3.FID
            inner join crm_OrgStructure t4 on t2.FID = t4.FID
            left join t_Department t5 on t4.FDepID = t5.FID
            left join t_Emp t6 on t8.FSupEmpID = t6.FID
            left join t_SubMessage t7 on t8.FPositionID = t7.FID
            where t2.FID = " + FID;

                 // Page bounds come from FRn, e.g. PageIndex 2 and PageSize 10 keep FRn 11 to 20.
                 // PageIndex 1 starts at FRn 1.
                 sql += Environment.NewLine + "SELECT * FROM #TableList WHERE ((FRn > " + ((PageIndex - 1) * PageSize) + ") AND (FRn <= " + (PageIndex * PageSize) + "))";
			     // The count is the second table and covers every entry of the node, not just the
			     // page. The temp table is dropped at the end of the same batch.
			     sql += @"
            select COUNT(1) FCount from #TableList
            drop table #TableList";
			return dbo.GetDataSet(sql); 
		}
		
		public object Save(Dictionary<int,DataRow> list_ID,int  FID,int  FCreateOrgID,int FDepID)
        {
            string sql = "";
            string sql_FIDs = "";
            // Only the FID column of each row is used and the dictionary keys are ignored, e.g.
            // rows 5 and 9 give "5,9," with a trailing comma.
            foreach (DataRow dr in list_ID.Values)
            {
                sql_FIDs += dr["FID"] + "," ;
            }

            // One row is inserted per value returned by obj_SplitString for @FIDs. Each row gets
            // the same node, department and organisation, and FDepAdmin starts at 0.
            sql = @"
                insert into crm_OrgStructureEntry(FID,FUserID,FDepID,FCreateOrgID,FDepAdmin)
                select @FID,[Value],@FDepID,@FCreateOrgID,0
                from [dbo].[obj_SplitString](@FIDs, ',', 1)";
            
                SqlParameter[] param1 = new SqlParameter[] {
					new SqlParameter("@FID",  FID) ,                   						
					new SqlParameter("@FDepID",  FDepID) ,          
					new SqlParameter("@FCreateOrgID", FCreateOrgID),
					new SqlParameter("@FIDs", sql_FIDs)
                };
                return dbo.ExecuteScalar(sql, param1);                            
            
        }
        
        public string Delete(string FEntryIDs)
        {        
                    Dictionary<object[], SqlParameter[]> dic = new Dictionary<object[], SqlParameter[]>();
            // The IDs are cleaned by ToIdList before they are put in the IN list.
            string sql = "DELETE crm_OrgStructureEntry WHERE FEntryID in ("+ToIdList(FEntryIDs)+")";
            SqlParameter[] param = {new SqlParameter("@FID", 1)};
            dic.Add(new object[] { Guid.NewGuid(), sql }, param);
            return dbo.ExecuteSqlTranParas(dic);    
        }

        public string Update(string FEntryIDs, int FDepAdmin)
        {
            Dictionary<object[], SqlParameter[]> dic = new Dictionary<object[], SqlParameter[]>();
            // FDepAdmin is an int, so only a number can be written into the statement.
            string sql = "update crm_OrgStructureEntry set FDepAdmin = " + FDepAdmin + " WHERE FEntryID in (" + ToIdList(FEntryIDs) + ")";
            dic.Add(new object[] { Guid.NewGuid(), sql }, null);
            return dbo.ExecuteSqlTranParas(dic);
        }

        public string UpdateField(string FEntryIDs, string FColumn, int FIs)
        {
            Dictionary<object[], SqlParameter[]> dic = new Dictionary<object[], SqlParameter[]>();
            // The column name is wrapped in brackets with any ] doubled, and a null name becomes
            // an empty name.
            string sql = "update crm_OrgStructureEntry set [" + (FColumn ?? "").Replace("]", "]]") + "] = " + FIs + " WHERE FEntryID in (" + ToIdList(FEntryIDs) + ")";
            dic.Add(new object[] { Guid.NewGuid(), sql }, null);
            return dbo.ExecuteSqlTranParas(dic);
        }

        /// <summary>
        /// Splits on commas, trims each part and keeps only parts that parse as long, e.g. " 3,
        /// x,7" gives "3,7". Null or empty input gives an empty string.
        /// </summary>
        private static string ToIdList(string ids)
        {
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(ids))
            {
                foreach (string part in ids.Split(','))
                {
                    long value;
                    if (long.TryParse(part.Trim(), out value))
                    {
                        list.Add(value.ToString());
                    }
                }
            }
            return string.Join(",", list);
        }
    }
}
