/*
 * Answers organization and lookup queries for the CRM. It covers user lists limited to one
 * company, a user's departments and the departments they can hand over to, and the companies a
 * user may choose. It also runs duplicate and global searches over a bill's view, detects
 * duplicate leads and pages product usage. Each query that resolves a company matches
 * crm_OrgStructure rows on FCreateOrgID against a root row with FParentID 0. The paged queries
 * share one pattern: they number rows into #table, return the count as the first table and return
 * the requested page as the second.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DorveLio.Module;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// 查询用户队列（FCompany>0 时只取该公司的用户：把不属于该公司的用户并入排除项，其余同 BLL_CRMService.QueryUsersList）
        /// </summary>
        /// <param name="FCompany">公司编号 用户下钻</param>
        public DataSet QueryUsersList(int Page, int Limit, string Filter, string Search, string ExcludeUser, int FCompany)
        {
            // Only a positive company id narrows the list; 0 or a negative id leaves ExcludeUser
            // exactly as passed.
            if (FCompany > 0)
            {
                // Builds a comma list of every user id that is not in any department of the
                // company. It uses for xml path to concatenate and stuff to remove the leading
                // comma.
                string sql = @"
                select stuff((select ','+CONVERT(varchar(10),FID) from t_User where FID not in(
                    select t1.FUserID from crm_OrgStructureEntry t1
                    inner join crm_OrgStructure t2 on t1.FID=t2.FID
                    inner join crm_OrgStructure t3 on t2.FCreateOrgID=t3.FCreateOrgID and t3.FParentID=0
                    where t3.FID=@FCompany) for xml path('')),1,1,'')";
                // The caller's ExcludeUser is kept only when TestIsInt accepts it, then merged
                // with the computed list and trimmed of edge commas. For example, ExcludeUser "5"
                // with outsiders "7,9" gives "5,7,9", while a rejected ExcludeUser with no
                // outsiders (a NULL result) gives "".
                ExcludeUser = ((new BLL_CRMService().TestIsInt(ExcludeUser) ? ExcludeUser : "") + "," + sqlHelper.ExecuteQuery(sql, new SqlParameter[] { new SqlParameter("@FCompany", FCompany) }).Rows[0][0]).Trim(',');
            }
            return new BLL_CRMService().QueryUsersList(Page, Limit, Filter, Search, ExcludeUser);
        }

        /// <summary>
        /// 获取部门队列（用户所在部门及所属公司、负责人标记）
        /// </summary>
        public DataSet QueryDeptList(string FUserID)
        {
            // Returns one row per department entry of the user. The left join keeps departments
            // whose company root is not found, with null company columns.
            string sql = @"
            select t1.FID id,t1.FName [name],t2.FID companyid,t2.FName companyname,t0.FEntryID,t0.FDepAdmin,t0.FExeDirector,t0.FTecDirector
            from crm_OrgStructureEntry t0
            inner join crm_OrgStructure t1 on t0.FID=t1.FID
            left join crm_OrgStructure t2 on t1.FCreateOrgID=t2.FCreateOrgID and t2.FParentID=0
            where t0.FUserID=@FUserID order by t1.FID";
            return sqlHelper.GetDataSet(sql, new SqlParameter[] { new SqlParameter("@FUserID", FUserID) });
        }

        /// <summary>
        /// 移交人部门队列（用户所在部门及其上级中的转客户项目部门 FIsADDept=1，同 FindToDept）
        /// </summary>
        public DataSet QueryToDeptList(string FUserID)
        {
            // The recursive CTE starts at the user's departments and follows FParentID upward,
            // collecting every ancestor. The outer query keeps only those flagged FIsADDept=1, and
            // in() collapses ancestors reached more than once.
            string sql = @"
            ;WITH T
            AS( 
                SELECT FID,FParentID FROM crm_OrgStructure where FID in(select FID from crm_OrgStructureEntry where FUserID=@FUserID)
                UNION ALL 
                SELECT U.FID,U.FParentID FROM crm_OrgStructure U INNER JOIN T ON U.FID=T.FParentID
            )
            select t1.FID id,t1.FName [name],t2.FID companyid,t2.FName companyname from crm_OrgStructure t1
            left join crm_OrgStructure t2 on t1.FCreateOrgID=t2.FCreateOrgID and t2.FParentID=0
            where t1.FIsADDept=1 and t1.FID in(select FID from T) order by t1.FID";
            return sqlHelper.GetDataSet(sql, new SqlParameter[] { new SqlParameter("@FUserID", FUserID) });
        }

        /// <summary>
        /// 客户项目数据补全：Table 所在部门，Table1 转客户项目部门
        /// </summary>
        public object QueryUserDeptAndToDept(int FUserID)
        {
            DataSet ds = QueryDeptList(FUserID.ToString());
            // The table is copied because a DataTable already owned by one DataSet cannot be added
            // to another. It is renamed so it does not collide with the first set's "Table".
            DataTable dt = QueryToDeptList(FUserID.ToString()).Tables[0].Copy();
            dt.TableName = "Table1";
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>
        /// 查询某个用户的兼职（多）部门信息
        /// </summary>
        public DataTable QueryUserMultiDept(int FUserID) => QueryDeptList(FUserID.ToString()).Tables[0];

        /// <summary>
        /// 查询用户部门队列
        /// </summary>
        public DataTable QueryUserDept(int FUserID) => QueryDeptList(FUserID.ToString()).Tables[0];

        /// <summary>
        /// 获取组织公司型的队列（管理员：全部公司；其他：所在部门的公司）
        /// </summary>
        public DataTable QueryOrgCompanyList(int FUserID)
        {
            // Users in role 1 get every root company. Everyone else gets only roots that share
            // FCreateOrgID with one of their departments.
            string sql = @"
            select t3.FID id,t3.FName [name] from crm_OrgStructure t3 where t3.FParentID=0
            and (exists(select 1 from t_RoleUser where FUserID=@FUserID and FID=1)
            or t3.FCreateOrgID in(select t2.FCreateOrgID from crm_OrgStructureEntry t1 inner join crm_OrgStructure t2 on t1.FID=t2.FID where t1.FUserID=@FUserID))
            order by t3.FID";
            return sqlHelper.ExecuteQuery(sql, new SqlParameter[] { new SqlParameter("@FUserID", FUserID) });
        }

        /// <summary>
        /// 查询重复数据（同名的未作废客户/联系人，同线索名称的未作废线索）
        /// </summary>
        /// <param name="FBillID">表ID</param>
        /// <param name="FUserID">登录人</param>
        /// <param name="Page">页码</param>
        /// <param name="Search">搜索条件</param>
        public DataSet QueryRepeatData(int FBillID, int FUserID, int Page, int Limit, string Search)
        {
            // SetBillTableName sets Table and ViewTable for this bill, and the SQL below reads
            // both, so this call must come first.
            SetBillTableName(FBillID);
            // Contacts are keyed by FEntryID and other bills by FID. Leads and bill 57 compare
            // FCompanyName instead of FName.
            string FIDField = FBillID == (int)EnumBillKey.CRM_CustContact ? "FEntryID" : "FID";
            string FNameField = FBillID == (int)EnumBillKey.CRM_SaleLead || FBillID == 57 ? "FCompanyName" : "FName";
            // A row counts as a duplicate when its name matches the search and the same name
            // appears on more than one non-banned row of the base table. Rows are numbered by
            // name, then id, so duplicates sit next to each other. For example, Page 2 with Limit
            // 20 returns num 21 to 40.
            string sql = @"
            select ROW_NUMBER()over(order by t1." + FNameField + ",t1." + FIDField + ") num,t1.* into #table from " + ViewTable + @" t1
            where isnull(t1.FBan,0)=0 and t1." + FNameField + " like @Search and t1." + FNameField + " in(select " + FNameField + " from " + Table + @"
            where isnull(FBan,0)=0 group by " + FNameField + @" having count(1)>1)
            select count(1) [count] from #table
            select top " + Limit + " * from #table where num>" + (Page - 1) * Limit + @" order by num
            drop table #table";
            return sqlHelper.GetDataSet(sql, new SqlParameter[] { new SqlParameter("@Search", "%" + Search + "%") });
        }

        /// <summary>
        /// 全局行内搜索（名称、编号、电话、手机，联系人另含客户名称，线索另含线索名称）
        /// </summary>
        public DataSet OverallSearch(int FBillID, int FUserID, int Page, int Limit, string Search)
        {
            SetBillTableName(FBillID);
            // Lists newest first by id. Contacts also match on customer name and other bills on
            // number; leads and bill 57 also match on company name.
            string sql = @"
            select ROW_NUMBER()over(order by t1." + (FBillID == (int)EnumBillKey.CRM_CustContact ? "FEntryID" : "FID") + " desc) num,t1.* into #table from " + ViewTable + @" t1
            where t1.FName like @Search or t1.FMobilePhone like @Search or t1.FPhone like @Search or t1." + (FBillID == (int)EnumBillKey.CRM_CustContact ? "CustomerName" : "FNumber") + " like @Search"
            + (FBillID == (int)EnumBillKey.CRM_SaleLead || FBillID == 57 ? " or t1.FCompanyName like @Search" : "") + @"
            select count(1) [count] from #table
            select top " + Limit + " * from #table where num>" + (Page - 1) * Limit + @" order by num
            drop table #table";
            return sqlHelper.GetDataSet(sql, new SqlParameter[] { new SqlParameter("@Search", "%" + Search + "%") });
        }

        /// <summary>
        /// 查询线索重复信息（未作废线索中线索名称或手机号码相同）：无重复返回 OK
        /// </summary>
        public string QuerySaleRepeatData(int FUserID, string FCompanyName, string FMobilePhone)
        {
            // The <>'' guards drop blank inputs, so a blank phone never matches leads that have a
            // blank phone. A matching name or a matching phone is enough on its own, and only the
            // first hit is reported.
            string sql = @"
            select top 1 t1.FCompanyName,t2.FName FToUserName from crm_SaleLead t1
            left join t_User t2 on t1.FToUser=t2.FID
            where isnull(t1.FBan,0)=0 and ((@FCompanyName<>'' and t1.FCompanyName=@FCompanyName) or (@FMobilePhone<>'' and t1.FMobilePhone=@FMobilePhone))";
            // Inputs are null-coalesced and trimmed first, so a value of only spaces counts as
            // blank.
            DataTable dt = sqlHelper.ExecuteQuery(sql, new SqlParameter[] { new SqlParameter("@FCompanyName", (FCompanyName ?? "").Trim()), new SqlParameter("@FMobilePhone", (FMobilePhone ?? "").Trim()) });
            if (dt.Rows.Count > 0)
            {
                return "已存在相同线索名称或手机号码的线索：" + dt.Rows[0]["FCompanyName"] + "（负责人：" + dt.Rows[0]["FToUserName"] + "）";
            }
            return "OK";
        }

        /// <summary>
        /// 查询产品使用
        /// </summary>
        /// <param name="FCustID">客户ID</param>
        /// <param name="FOrderField">排序字段</param>
        /// <param name="FAscDesc">升序降序</param>
        public DataSet QueryCustProductUsage(long FCustID, int Page, int Limit, string FOrderField, string FAscDesc)
        {
            // An order field rejected by IsSafeIdentifier falls back to FID. An unrecognized
            // direction becomes empty, which SQL Server treats as ascending.
            if (!IsSafeIdentifier(FOrderField))
            {
                FOrderField = "FID";
            }
            if (!IsSortDirection(FAscDesc))
            {
                FAscDesc = "";
            }
            string sql = @"
            select ROW_NUMBER()over(order by " + FOrderField + " " + FAscDesc + @") num,* into #table from crm_CustProductUsage where FCustID=@FCustID
            select count(1) [count] from #table
            select top " + Limit + " * from #table where num>" + (Page - 1) * Limit + @" order by num
            drop table #table";
            return sqlHelper.GetDataSet(sql, new SqlParameter[] { new SqlParameter("@FCustID", FCustID) });
        }

        /// <summary>
        /// 查询产品型号队列
        /// </summary>
        public DataTable GetCustProductModel()
        {
            return sqlHelper.ExecuteQuery("select distinct FName id,FName [name] from t_Goods where isnull(FName,'')<>'' order by FName");
        }
    }
}
