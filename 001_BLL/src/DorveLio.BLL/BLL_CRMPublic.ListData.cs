/*
 * Builds and runs the SQL Server text behind the CRM list, detail, sea-group and merge screens for
 * customers, contacts, sales leads and the public "sea" pools they can be moved into. GetListData
 * checks the sort inputs and then hands off by bill id. GetNoSeaListData handles owned records and
 * GetSeaListData handles pooled records and the pool definitions. Both turn a JSON array of search
 * rows into a WHERE clause through CompareActionText and AppendCondition, add row-level permission
 * rules, and return a DataSet whose first table is the total count and whose second is one page.
 * Merge and GetMergeData use the merge field list from GetMergeBillField, and Merge queues its
 * statements for one transactional call.
 */
using DorveLio.Common;
using DorveLio.Help;
using DorveLio.Module;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public DataSet GetListData(int FBillId, int FUserID, int FPage, int FLimit, int FSolutionSeaGroupID, string FKeyWordJson, string FOrderField, string FAscDesc)
        {
            // Admin status is looked up once here and passed to both list builders, which skip all
            // permission filtering when it is true.
            bool _IsAdminRole = IsAdminRole(FUserID);
            FKeyWordJson = FKeyWordJson == null ? "" : FKeyWordJson.Trim();
            // FOrderField goes straight into the ROW_NUMBER ORDER BY text, so anything that fails
            // IsSafeIdentifier (null, empty, or containing spaces or other symbols) is replaced
            // with FID.
            if (!IsSafeIdentifier(FOrderField))
            {
                FOrderField = "FID";
            }
            // Any value other than asc or desc (in any case, with surrounding spaces allowed)
            // becomes empty, so ROW_NUMBER falls back to SQL Server's default ascending order.
            if (!IsSortDirection(FAscDesc))
            {
                FAscDesc = "";
            }
            DataSet dataSet=null;
            // A bill id outside these seven cases leaves dataSet null, and that null is what the
            // caller gets back.
            switch (FBillId)
            {
                case (int)EnumBillKey.CRM_Customer://客户
                case (int)EnumBillKey.CRM_CustContact://联系人
                case (int)EnumBillKey.CRM_SaleLead://线索
                    dataSet = GetNoSeaListData(FBillId, FUserID, FPage, FLimit, FSolutionSeaGroupID, FKeyWordJson, FOrderField, FAscDesc, _IsAdminRole);
                    break;
                // 55 and 57 are matched as literals; GetSeaListData tests the same two numbers to
                // pick the public customer and public lead queries.
                case 55://公共客户
                case 57://公共线索
                case (int)EnumBillKey.CRM_SaleLeadSea://线索公海管理
                case (int)EnumBillKey.CRM_CustomerSea://客户公海管理
                    dataSet = GetSeaListData(FBillId, FUserID, FPage, FLimit, FSolutionSeaGroupID, FKeyWordJson, FOrderField, FAscDesc, _IsAdminRole);
                    break;
            }
            return dataSet;

        }
        /// <summary>
        /// 客户、联系人、线索
        /// </summary>
        /// <param name="FBillId"></param>
        /// <param name="FUserID"></param>
        /// <param name="FPage"></param>
        /// <param name="FLimit"></param>
        /// <param name="FSolutionID"></param>
        /// <param name="FKeyWord"></param>
        /// <param name="FOrderField"></param>
        /// <param name="FAscDesc"></param>
        /// <param name="_IsAdminRole"></param>
        /// <returns></returns>
        private DataSet GetNoSeaListData(int FBillId, int FUserID, int FPage, int FLimit, int FSolutionID, string FKeyWord, string FOrderField, string FAscDesc, bool _IsAdminRole)
        {
            #region 变量
            // MaxPower returns the highest FQuery level across the user's roles for this bill, or
            // 1 when the user has no role rows. Levels 1 to 4 pick the FGetRule branch below.
            int _MaxQueryLevel = MaxPower(FUserID, FBillId, "FQuery");//最大权限(用于控制查询数据的多少)
            // The caller's page number is 1-based. Lowering it by one lets FPage * FLimit be the
            // count of rows to skip.
            FPage = FPage - 1;
            FKeyWord = FKeyWord == null?"": FKeyWord.Trim();
            string newSql = "";
            string qrb = "";//与新建一样
            // Level 2 fills #User with the users of the caller's own employee and every employee
            // beneath it through FSupEmpID, recursing with no depth limit. The text goes at the
            // top of the batch so #User exists before FGetRule reads it.
            if (_MaxQueryLevel == 2)
            {
                qrb = Environment.NewLine + @"declare @FEmpID int;select @FEmpID = FEmpID from t_User tt inner join t_Emp t2 on tt.FEmpID=t2.FID where tt.FID=" + FUserID.ToString() + @"
                ;WITH T
                AS( 
                    SELECT FID,FSupEmpID,FName,0 L from t_Emp where FID=@FEmpID
                    UNION ALL 
                    SELECT U.FID,U.FSupEmpID,U.FName,L+1   
                    FROM t_Emp U INNER JOIN T ON U.FSupEmpID=T.FID  
                )
                SELECT t2.FID into #User FROM T 
                inner join t_User t2 on T.FID=t2.FEmpID
                OPTION(MAXRECURSION 0)";
            }
            else if (_MaxQueryLevel == 4)
            {
                // Level 4 fills #User with the distinct users assigned to any org-structure node
                // the caller belongs to, or to any node below those nodes through FParentID.
                qrb +=  Environment.NewLine + @";WITH T
                AS( 
                    SELECT FID,FParentID,FName,0 L from crm_OrgStructure where FID in(select FID from crm_OrgStructureEntry where FUserID=" + FUserID.ToString() + @")
                    UNION ALL 
                    SELECT U.FID,U.FParentID,U.FName,L+1   
                    FROM crm_OrgStructure U INNER JOIN T ON U.FParentID=T.FID  
                )
                SELECT DISTINCT FUserID into #User FROM T 
                inner join crm_OrgStructureEntry t0 on t0.FID=T.FID 
                inner join t_User t1 on t0.FUserID=t1.FID
                OPTION(MAXRECURSION 0)";
            }
            // These defaults suit customers and leads. Contacts change FIDFieldName to FEntryID,
            // and a level or solution with no branch below leaves FGetRule empty.
            string BillFieldTable = "";//线索的配置
            string FIDFieldName = "FID";//线索的IDField
            string FGetRule = "";
            string NewWhere = " 1=1 ";
            // An empty keyword string deserializes to null, and so does any JSON that is not an
            // array. The FKeyWord != "" test comes first so Json.Count is not read when the string
            // is empty.
            JArray Json = JsonConvert.DeserializeObject(FKeyWord) as JArray;
            #endregion
            #region 搜索条件
            // Each array item is expected to carry Field, Compare and KeyWord properties, which
            // are read as strings.
            if (FKeyWord != "" && Json.Count>0)
            {
                
                string str = "";
                string CustLabelStr = "";
                #region 搜索条件
                for (int i = 0; i < Json.Count; i++)
                {
                    #region 标签
                    // For customers, rows whose Field is quyu, shengji or diqu never become column
                    // conditions. Their KeyWord is kept as a list of sea ids for the subtree
                    // lookup below.
                    if (FBillId == (int)EnumBillKey.CRM_Customer)
                    {
                        if (Json[i]["Field"].ToString() == "quyu" || Json[i]["Field"].ToString() == "shengji" || Json[i]["Field"].ToString() == "diqu")
                        {
                            if (Json[i]["KeyWord"].ToString() != "")
                            {
                                // A later non-empty label row overwrites an earlier one, so only
                                // the last one counts.
                                CustLabelStr = Json[i]["KeyWord"].ToString();
                            }
                            continue;
                        }
                    }
                    #endregion
                    // CompareActionText returns "" for a rejected field or an unknown operator.
                    // While str is still empty, the next valid condition simply replaces it, so
                    // the clause never starts with a dangling and.
                    if (str == "")
                    {
                        str = CompareActionText(Json[i]["Field"].ToString(), Json[i]["Compare"].ToString(), Json[i]["KeyWord"].ToString());
                    }
                    else
                    {
                        str = AppendCondition(str, CompareActionText(Json[i]["Field"].ToString(), Json[i]["Compare"].ToString(), Json[i]["KeyWord"].ToString()));
                    }
                }
                #region 标签的查询
                // The label query runs only when the kept keyword is a plain comma-separated
                // integer list, because it is pasted into an IN clause.
                if (CustLabelStr != "" && IsIdList(CustLabelStr))
                {
                    string custsql = @";WITH T
                    AS( 
                        SELECT FID,FParentID from crm_CustomerSea where FID in(" + CustLabelStr + @")
                        UNION ALL 
                        SELECT U.FID,U.FParentID
                        FROM crm_CustomerSea U INNER JOIN T ON U.FParentID=T.FID
                    )
                    SELECT STUFF((SELECT ',' + convert(varchar(10),FID)FROM T group by FID FOR xml path('')),1,1,'')";
                    // The recursive CTE collects the chosen seas and all their descendants through
                    // FParentID. STUFF plus FOR XML PATH then folds them into one string such as
                    // "3,7,9" in a single row and column.
                    DataTable dtCust = sqlHelper.GetDataSet(custsql, null, CommandType.Text).Tables[0];

                    // When no sea matches, the aggregate comes back as NULL, and no FToSeaID
                    // filter is added.
                    if (dtCust.Rows.Count > 0 && dtCust.Rows[0][0] != DBNull.Value)
                    {
                        if (str == "")
                        {
                            str = " FToSeaID in(" + dtCust.Rows[0][0].ToString() + ")";
                        }
                        else
                        {
                            str = str + Environment.NewLine + " and FToSeaID in(" + dtCust.Rows[0][0].ToString() + ")";
                        }
                    }
                }

                #endregion
                // The conditions are wrapped in parentheses so that, once they sit inside the and
                // chain of the outer WHERE, they form one group.
                NewWhere = str == "" ? " 1=1 " : "(" + str + ")";
                #endregion
            }
            #endregion
            #region 构造语句
            newSql = "";
            string GetStatusWhere = "";
            // Each bill picks its team table, which holds the extra users who may see a record,
            // its source view, and whether only claimed rows (FGetStatus=1) are listed. Contacts
            // have no FGetStatus filter.
            if (FBillId == (int)EnumBillKey.CRM_Customer)
            {
                BillFieldTable = "crm_CustomerTeam";
                // The business and opportunity ids are wrapped in isnull so a customer with no
                // link returns 0 rather than NULL.
                newSql += Environment.NewLine + "select FID,FNumber,FName,FType,FTypeText,FToUserName,FToSeaName,FDeptName,FUsageLevelText,FRelationStatusText,FPhone,FProvinceText,FCityText,FCountyText,FAddress,FTradeText,FFormText,FBillerName,FBillerDate,FBan,FLongitude,FLatitude,FAgentLevelText,FLastFollowUpDate,isnull(FBusinessID,0) FBusinessID,isnull(FBusinessOpportunityID,0) FBusinessOpportunityID,isnull(FBusinessOpportunityContactID,0) FBusinessOpportunityContactID,FBusinessOpportunityName,FBusinessOpportunityContactName  \r\n                from view_crm_CustomerInfo t1 ";
                GetStatusWhere = " and FGetStatus=1 ";
            }
            else if (FBillId == (int)EnumBillKey.CRM_CustContact)
            {
                BillFieldTable = "crm_CustContactTeam";
                // Contacts are identified by FEntryID, so the team-table subqueries match FEntryID
                // instead of FID.
                FIDFieldName = "FEntryID";
                newSql += Environment.NewLine + "select * from view_crm_CustContact t1";
            }
            else if (FBillId == (int)EnumBillKey.CRM_SaleLead)
            {
                BillFieldTable = "crm_SaleLeadTeam";
                newSql += Environment.NewLine + "select * from view_crm_SaleLead t1 ";
                GetStatusWhere = " and FGetStatus=1";
            }
            if (FSolutionID == -1)
            {
                #region 转移权限（列表）
                if (!_IsAdminRole)
                {
                    // Level 1 shows records the user owns or is an active (FBan=0) team member of.
                    if (_MaxQueryLevel == 1)
                    {
                        FGetRule = "and (t1.FToUser=" + FUserID.ToString() + " or t1." + FIDFieldName + " in(select DISTINCT FID from " + BillFieldTable + " where FUserID=" + FUserID.ToString() + " and FBan=0))";
                    }
                    else if (_MaxQueryLevel == 2)
                    {
                        // Level 2 applies the owner-or-team test to every user in the #User
                        // employee subtree, not only the caller.
                        FGetRule = "and (t1.FToUser in (select FID from #User) or t1." + FIDFieldName + " in(select DISTINCT FID from " + BillFieldTable + " where FUserID in(select FID from #User) and FBan=0))";
                    }
                    else if (_MaxQueryLevel == 3)
                    {
                        // Level 3 adds records owned by anyone who shares an org-structure node
                        // with the caller. Unlike level 4, it does not reach child nodes.
                        FGetRule = "and (t1.FToUser=" + FUserID.ToString() + " or t1." + FIDFieldName + " in(select DISTINCT FID from " + BillFieldTable + " where FUserID=" + FUserID.ToString() + " and FBan=0) or t1.FToUser in(select FUserID from crm_OrgStructureEntry where FID in(select FID from crm_OrgStructureEntry where FUserID=" + FUserID.ToString() + ")))";
                    }
                    else if (_MaxQueryLevel == 4)
                    {
                        // Level 4 keeps the caller's own and team records and adds records owned
                        // by anyone in the #User org subtree.
                        FGetRule = "and (t1.FToUser=" + FUserID.ToString() + " or t1." + FIDFieldName + " in(select DISTINCT FID from " + BillFieldTable + " where FUserID=" + FUserID.ToString() + " and FBan=0) or t1.FToUser in(select FUserID from #User))";
                    }
                }
                #endregion
            }
            else if (FSolutionID == -2)
            {
                //我的客户(*)
                FGetRule = "and t1.FToUser=" + FUserID.ToString();
            }
            else if (FSolutionID == -3)
            {
                //我的团队（*）
                FGetRule = "and t1." + FIDFieldName + " in(select FID from " + BillFieldTable + " where FUserID=" + FUserID.ToString() + " and FBan=0)";
            }
            else if (FSolutionID == -4)
            {
                //一周未跟进的
                FGetRule = @"and t1.FToUser=" + FUserID.ToString() + @" and DateDiff(dd,FGetTime,getdate())>7 
                and (select COUNT(1) from crm_WorkCircle where FType=1 and FVisitType=1 
                and FvisitObject=t1." + FIDFieldName + " and DateDiff(dd,FDateTime,getdate())<=7)<1";
            }
            else
            {
                // Unknown solution ids get a condition that is always false, so the count is 0 and
                // the page is empty rather than unfiltered.
                FGetRule = "and 1=2";
            }
            // The parts are joined in a fixed order: permission rule, claim status, then the
            // parenthesised search. Because the first two start with "and", they need the leading
            // where 1=1.
            newSql = newSql + " where 1=1 " + FGetRule + GetStatusWhere + " and (" + NewWhere + ")";
            if (FBillId==(int)EnumBillKey.CRM_SaleLead)
            {
                // Leads that already carry a non-zero FCustomerID are left out of the lead list.
                newSql += " and isnull(FCustomerID,0)=0 ";
            }
            // Numbering every filtered row into #table lets one pass give both the total count and
            // any page.
            newSql = qrb + Environment.NewLine + "select ROW_NUMBER()over(order by " + FOrderField + " " + FAscDesc + @") num,* 
            into #table from (" + Environment.NewLine + newSql + ")t0" + Environment.NewLine;
            // Paging example: FPage 3 becomes 2 at the top; with FLimit 20 the page is the 20 rows
            // with num 41 to 60. The count select and the page select are the only result sets, so
            // Tables[0] is the count and Tables[1] is the page.
            newSql = newSql + "select count(1) [count] from #table " + Environment.NewLine + @" 
            select top " + FLimit.ToString() + " * from #table where num>" + (FPage * FLimit).ToString() + " order by num";
            // Each drop checks object_id first, so it runs only when that temp table exists in the
            // session. #User exists only for levels 2 and 4.
            newSql = newSql + Environment.NewLine + @"if object_id('tempdb..#table') is not null Begin
            drop table #table
            End ";
            newSql = newSql + Environment.NewLine + @"if object_id('tempdb..#User') is not null Begin
            drop table #User
            End ";
            newSql = newSql + Environment.NewLine + @"if object_id('tempdb..#dept') is not null Begin
            drop table #dept
            End ";                       
            // The permission prefix, the numbering, both result selects and the cleanup all go in
            // as one batch, so the temp tables stay in scope from one statement to the next.
            return sqlHelper.GetDataSet(newSql, null, CommandType.Text);
            #endregion
        }
        #region 转换为搜索SQL的条件

        /// <summary>
        /// 在已有条件后以 and 拼接一个条件（条件为空时不拼接）
        /// </summary>
        private static string AppendCondition(string Where, string Condition)
        {
            // Example: AppendCondition("A = N'1'", "") returns the first argument unchanged, while
            // a non-empty second argument is placed on a new line after " and ".
            return Condition == "" ? Where : Where + Environment.NewLine + " and " + Condition;
        }

        private string CompareActionText( string _Field, string _FCompare, string KeyWord)
        {


            // Single quotes are doubled before the keyword is placed inside N'...' literals, so
            // O'Neil becomes O''Neil.
            KeyWord = KeyWord.Replace("'", "''");

            string _SqlWhere = "";
            // A field name that fails the identifier pattern makes this row add no condition at
            // all.
            if (!IsSafeIdentifier(_Field))
            {
                return _SqlWhere;
            }
            // The operator names are the Chinese labels sent by the client. Comparisons are done
            // on Unicode string literals, and an unrecognised operator yields "".
            switch (_FCompare)
            {
                case "等于":
                    _SqlWhere = _Field + " = N'" + KeyWord + "'";
                    break;
                case "不等于":
                    _SqlWhere = _Field + " <> N'" + KeyWord + "'";
                    break;
                case "大于":
                    _SqlWhere = _Field + " > N'" + KeyWord + "'";
                    break;
                case "大于等于":
                    _SqlWhere = _Field + " >= N'" + KeyWord + "'";
                    break;
                case "小于":
                    _SqlWhere = _Field + " < N'" + KeyWord + "'";
                    break;
                case "小于等于":
                    _SqlWhere = _Field + " <= N'" + KeyWord + "'";
                    break;
                case "为空":
                    _SqlWhere = _Field + " is null ";
                    break;
                case "不为空":
                    _SqlWhere = _Field + " is not null ";
                    break;
                case "包含":
                    _SqlWhere = _Field + " LIKE N'%" + KeyWord + "%'";
                    break;
                case "不包含":
                    _SqlWhere = _Field + " not like N'%" + KeyWord + "%' ";
                    break;
                case "左包含":
                    _SqlWhere = _Field + " like N'%" + KeyWord + "' ";
                    break;
                case "右包含":
                    _SqlWhere = _Field + " like N'" + KeyWord + "%' ";
                    break;
                // "in" needs a comma-separated integer list. An empty keyword or a bare "0" adds
                // no condition.
                case "in":
                    if (KeyWord != "" && KeyWord != "0" && IsIdList(KeyWord))
                    {
                        _SqlWhere = _Field + " in(" + KeyWord + ")";
                    }
                    break;
                default:
                    break;
            }
            return _SqlWhere;
        }

        /// <summary>
        /// 字段名校验
        /// </summary>
        private static bool IsSafeIdentifier(string value)
        {
            // This allows only word characters, dots and square brackets, at least one of them.
            // "t1.[FName]" passes, but "FName desc", an empty string or null fails.
            return Regex.IsMatch(value ?? "", @"^[\w\.\[\]]+$");
        }

        /// <summary>
        /// 排序方向校验
        /// </summary>
        private static bool IsSortDirection(string value)
        {
            // Only the trimmed copy is compared. The caller keeps and uses the untrimmed original
            // once it passes.
            string direction = (value ?? "").Trim();
            return direction.Equals("asc", StringComparison.OrdinalIgnoreCase) || direction.Equals("desc", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// ID列表校验（逗号分隔的整数）
        /// </summary>
        private static bool IsIdList(string value)
        {
            // Accepts signed integers separated by commas, with optional spaces, such as "1,
            // 2,-3". An empty string, "1,,2" or "1;2" fail.
            return Regex.IsMatch(value ?? "", @"^\s*-?\d+(\s*,\s*-?\d+)*\s*$");
        }
        #endregion
        #region 获取字段数据
        /// <summary>
        /// 获取BillFIeldId的Settings数据
        /// </summary>
        /// <param name="FBillID"></param>
        /// <returns></returns>
        public DataSet GetBillField(int FBillID)
        {
            string sql;
            // Bill id 357 reads the field settings of bill 57 and also drops the field with FSN
            // 13. Every other id reads its own settings.
            if (FBillID == 357)
            {
                //线索
                sql = "select * from crm_BillField where FBillID=57  and FSN<>13 and FIsShow<>-1 and (FType=1 or FType=3) order by FSn";
            }
            else
            {
                // Only fields with FType 1 or 3 that are not hidden (FIsShow -1) come back, in FSn
                // order.
                sql = "select * from crm_BillField where FBillID=" + FBillID.ToString() + " and FIsShow<>-1 and (FType=1 or FType=3) order by FSn";
            }
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }
        /// <summary>
        /// 获取合并需要创建的临时表
        /// </summary>
        /// <param name="FBillID"></param>
        /// <returns></returns>
        public DataTable GetMergeBillField(int FBillID)
        {
            // Merge fields are those with FType 2 or 3, hidden ones included. FType 3 fields
            // therefore show up both here and in GetBillField.
            string sql = "select * from crm_BillField where FBillID=" + FBillID.ToString() + " and (FType=2 or FType=3) order by FSn";
            return sqlHelper.ExecuteQuery(sql, null, CommandType.Text);
        }
        #endregion

        #region maxpower
        /// <summary>
        /// 获取角色内 修改、查询、删除 最大值
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FBillID"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        private int MaxPower(int FUserID, int FBillID, string Type)
        {
            // Type is pasted in as a column name of crm_RolePower, such as FQuery. MAX across all
            // the user's roles picks the most permissive value, and isnull makes a user with no
            // roles for this bill get 1.
            string sql = @"--【查询】最大的权限
            select isnull(MAX(" + Type + @"),1) from crm_RolePower tt
            inner join crm_RoleUser t1 on tt.FID=t1.FRoleID
            where t1.FUserID=" + FUserID.ToString() + " and tt.FBillID=" + FBillID.ToString();
            // The scalar from sqlHelper.ExecuteScalar is returned directly as the permission
            // level.
            return sqlHelper.ExecuteScalar(sql, null);
        }
        #endregion

        #region IsAdminRole
        /// <summary>
        /// 是否为管理员
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        private bool IsAdminRole(int FUserID)
        {
            // A user counts as admin when t_RoleUser links them to role FID 1.
            string newSql = "select 1 from t_RoleUser where FUserID=" + FUserID.ToString() + " and FID=1";
            if (sqlHelper.GetDataSet(newSql, null, CommandType.Text).Tables[0].Rows.Count <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion
        #region 公海：公共客户、公共线索
        /// <param name="FUserID"></param>
        /// <param name="FPage"></param>
        /// <param name="FLimit"></param>
        /// <param name="FSeaGroupID"></param>
        /// <param name="FKeyWord"></param>
        /// <param name="FOrderField"></param>
        /// <param name="FAscDesc"></param>
        /// <param name="_IsAdminRole"></param>
        /// <returns></returns>
        private DataSet GetSeaListData(int FBillId, int FUserID, int FPage, int FLimit, int FSeaGroupID, string FKeyWord, string FOrderField, string FAscDesc, bool _IsAdminRole)
        {
            // The 1-based page becomes 0-based here, as in GetNoSeaListData.
            FPage = FPage - 1;
            string newWhere = " 1=1 ";
            string newSql = "";
            string FGetRule = "";//转移权限     
            // As in the non-sea path, an empty FKeyWord gives a null Json, and the != "" test
            // keeps Json.Count from being read.
            JArray Json = JsonConvert.DeserializeObject(FKeyWord) as JArray;
            if (FKeyWord != "" && Json.Count > 0)
            {
                string Wherestr = "";
                #region 条件
                for (int i = 0; i < Json.Count; i++)
                {
                    if (Wherestr == "")
                    {
                        Wherestr = CompareActionText(Json[i]["Field"].ToString(), Json[i]["Compare"].ToString(), Json[i]["KeyWord"].ToString());
                    }
                    else
                    {
                        Wherestr = AppendCondition(Wherestr, CompareActionText(Json[i]["Field"].ToString(), Json[i]["Compare"].ToString(), Json[i]["KeyWord"].ToString()));
                    }
                }
                #endregion
                // The search conditions are not applied inside the inner query. They go on the
                // outer derived table t0, so Field names must match the columns that inner query
                // selects.
                if (Wherestr != "")
                {
                    FGetRule = " and (" + Wherestr + ")";
                }
            }
            // SeaTable, ManageTable and LeaguerTable are read straight after this call, so it has
            // to run before qrb is built.
            SetBillTableName(FBillId);
            // #seaManage holds the seas the user manages plus all their descendants. #seaLeaguer
            // holds the seas the user is a member of plus all their ancestors. Both are built for
            // every bill but used only for 55 and 57.
            string qrb = @"
            --管理员的本级及下级
            ;WITH T
            AS( 
                SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FID from " + ManageTable + @" where FUserID=" + FUserID.ToString() + @")
                UNION ALL 
                SELECT U.FID,U.FParentID,U.FName   
                FROM " + SeaTable + " U INNER JOIN T ON U.FParentID=T.FID\r\n            )\r\n            select distinct * into #seaManage from T\r\n            --管理员的本级及上级\r\n            /*;WITH T\r\n            AS( \r\n                SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FID from " + ManageTable + @" where FUserID= " + FUserID.ToString() + @")
                UNION ALL 
                SELECT U.FID,U.FParentID,U.FName   
                FROM " + SeaTable + @" U INNER JOIN T ON U.FID=T.FParentID
            )
            insert into #seaManage
            select distinct * from T*/
            --成员的本级及上级
            ;WITH T
            AS( 
                SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FID from " + LeaguerTable + @" where FUserID= " + FUserID.ToString() + @")
                UNION ALL 
                SELECT U.FID,U.FParentID,U.FName   
                FROM " + SeaTable + @" U INNER JOIN T ON U.FID=T.FParentID
            )
            select distinct * into #seaLeaguer from T
            ";
            // The public pools list only unclaimed rows (FGetStatus=0). FSeaGroupID -1 means all
            // seas; any other value narrows the list to that one sea.
            if (FBillId == 55)//公共客户
            {
                if (FSeaGroupID != -1)
                {
                    newWhere = " FToSeaID=" + FSeaGroupID.ToString();
                }
                newSql = @"
                --数据查询
                select FID,FNumber,FName,FToUserName,FToSeaName,FUsageLevelText,FRelationStatusText,FProvinceText,FPhone,FBillerName,FBillerDate,FReturn,FBan,FGetStatus,FGetStatusText,FAgentLevelText,FToSeaID 
                from view_crm_CustomerInfo
                where FGetStatus=0 and " + newWhere;
                // Non-admins see rows in seas they manage, or rows in seas they belong to when
                // that sea's FGoAndGetRule is 0.
                if (!_IsAdminRole)
                {
                    newSql = newSql + @"and (FToSeaID in(select FID from #seaManage) --公海管理员

                    or (FToSeaID in(select FID from #seaLeaguer)and FGoAndGetRule=0))--公海成员 and 分配领取规则=0" + Environment.NewLine;
                }
            }
            else if (FBillId == 57)//公共线索
            {
                if (FSeaGroupID != -1)
                {
                    newWhere = " FToSeaID=" + FSeaGroupID.ToString();
                }
                newSql = @"
                --数据查询
                select FID,FNumber,FName,FCompanyName,FDeptName,FPost,FAddress,FPhone,FMobilePhone,FBillerDate,FReturn,FBan,FGetStatus,FGetStatusText,FBillerName,FEmail,FWebSite,FFormName,FToSeaName,FToUserName,FToSeaID,FReturnIdentificationName 
                from view_crm_SaleLead
                where FGetStatus=0 and " + newWhere;
                if (!_IsAdminRole)
                {
                    newSql = newSql + @"and (FToSeaID in(select FID from #seaManage) --公海管理员

                    or (FToSeaID in(select FID from #seaLeaguer)and FGoAndGetRule=0))--公海成员 and 分配领取规则=0" + Environment.NewLine;
                }
            }
             else if (FBillId == (int)EnumBillKey.CRM_CustomerSea)
            {
                // For the sea-definition bills, -2 limits the list to seas the user directly
                // manages. Any other group id lists every sea.
                if (FSeaGroupID == -2)
                {
                    //我管理的公海
                    newWhere = " t1.FID in(select FID from  crm_CustomerSeaManageUser where FUserID=" + FUserID.ToString() + ")";
                }
                // The sea-definition queries read no temp tables, so qrb is not prepended for
                // these bills.
                newSql = @"select * from view_crm_CustomerSea t1 where " + newWhere;
            }
            else if (FBillId == (int)EnumBillKey.CRM_SaleLeadSea)
            {
                if (FSeaGroupID == -2)
                {
                    //我管理的公海
                    newWhere = " t1.FID in(select FID from  crm_SaleLeadSeaManageUser where FUserID=" + FUserID.ToString() + ")";
                }
                newSql = @"select * from view_crm_SaleLeadSea t1 where " + newWhere;
            }

            // As in the non-sea path, ROW_NUMBER over the filtered rows is stored in #table, which
            // then feeds both the count and the page.
            string ReturnSql = @"select ROW_NUMBER()over(order by " + FOrderField + " " + FAscDesc + @") num,* into #table from 
                (" + newSql + @")t0 where 1=1 " + FGetRule;
            ReturnSql = ReturnSql + " select count(1) [count] from #table " + Environment.NewLine;
            // Example: page 1 with FLimit 10 gives num>0, which is rows 1 to 10. The count and the
            // page are again Tables[0] and Tables[1].
            ReturnSql = ReturnSql + " select top " + FLimit.ToString() + " * from #table where num>" + (FPage * FLimit).ToString() + " order by num" + Environment.NewLine;
            ReturnSql += @"drop table #table ";
            if (FBillId == 55 || FBillId == 57)
            {
                // The sea temp tables are dropped and qrb is placed first only for bills 55 and
                // 57. These unguarded drops are fine only because qrb created both tables earlier
                // in the same batch.
                ReturnSql += @"drop table #seaManage ";
                ReturnSql += @"drop table #seaLeaguer ";
                //客户线索业务之前处理可以联动权限控制（条件最复杂，放前面）
                ReturnSql = qrb + ReturnSql;
            }

            // For 55 and 57 the batch runs in this order: sea CTEs, numbering, count, page, drops.
            return sqlHelper.GetDataSet(ReturnSql, null, CommandType.Text);

        }
        #endregion
        #region 合并操作

        /// <summary>
        /// 获取合并数据
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FIDs"></param>
        /// <returns></returns>
        public DataSet GetMergeData(int FBillID, int FUserID, string FIDs)
        {
            // An id string that is not a plain integer list is replaced with "0" before it goes
            // into the IN clause.
            if (!IsIdList(FIDs))
            {
                FIDs = "0";
            }
            // The merge field list drives both the columns selected here and the metadata table
            // sent back with them.
            DataTable dtBillField = GetMergeBillField(FBillID);
            SetBillTableName(FBillID);
            System.Text.StringBuilder FieldStr = new System.Text.StringBuilder();
            foreach (DataRow dr in dtBillField.Rows)
            {
                // The last row gets no trailing comma, so for fields FName, FPhone the list reads
                // "FName,FPhone".
                if (dtBillField.Rows.IndexOf(dr) == dtBillField.Rows.Count - 1)
                {
                    FieldStr.Append(dr["FieldName"]);
                }
                else
                {
                    FieldStr.Append(dr["FieldName"]?.ToString()+",");
                }
            }
            // Contacts are keyed by FEntryID and every other bill by FID. ViewTable comes from the
            // SetBillTableName call just above.
            string newSql = " select " + FieldStr.ToString() + " from " + ViewTable + " where " + (FBillID == (int)EnumBillKey.CRM_CustContact ? "FEntryID" : "FID") + " in (" + FIDs + ") ";
            DataSet ds = sqlHelper.GetDataSet(newSql, null, CommandType.Text);
            // The field definitions are added to the result as a second table named Table1, so the
            // caller gets the record values and their field metadata in one DataSet.
            dtBillField.TableName = "Table1";
            ds.Tables.Add(dtBillField);
            return ds;
        }
        /// <summary>
        /// 合并操作（FIDs为合并的FID）
        /// </summary>
        /// <param name="_action">op3为保存操作，op4为提交操作</param>
        /// <param name="FBillID"></param>
        /// <param name="FGroup"></param>
        /// <returns></returns>
        private string Merge(int FBillID, string _action, string JsonData, string FIDs, int FUserID)
        {
            // JsonData must hold main_id, the surviving record, plus one property for each non-ID
            // merge field; each becomes a value in the update below.
            JObject meta = (JObject)JsonConvert.DeserializeObject(JsonData);
            // Each statement is keyed by a new array holding a fresh Guid and the SQL. Array keys
            // compare by reference, so identical SQL text never collides, and the statements plus
            // their parameters go to ExecuteSqlTranParas together.
            Dictionary<Object[], SqlParameter[]> SqlParametersList = new Dictionary<Object[], SqlParameter[]>();
            // FIDs must include main_id as well as the records being merged into it.
            if (!IsIdList(FIDs))
            {
                return "参数错误";
            }
            // Any result from IsBanStatus other than "OK" is returned to the caller as the
            // message, and nothing is queued.
            string IsBan = IsBanStatus(FBillID, FIDs);
            if (IsBan != "OK")
            {
                return IsBan;
            }
            // Table and TeamTable are read from here on, so this call must come before any
            // statement is built.
            SetBillTableName(FBillID);
            string main_id = meta["main_id"].ToString();
            int mainIdValue;
            // main_id is pasted into the SQL text below, so it has to parse as an integer first.
            if (!int.TryParse(main_id, out mainIdValue))
            {
                return "参数错误";
            }
            //日志记录
            string FRemark = "";
            // The log entry is queued first, while every merged record still exists. Its text
            // lists each one as "name-id", joined with commas inside 合并（…）.
            string newSql = @"
            insert into crm_OperationLog(FBillID,FObjID,FOperUserID,FOperType,FDate)
            select " + FBillID.ToString() + "," + main_id + "," + FUserID.ToString() + ",'合并（'+stuff((" + Environment.NewLine
                + @"(
	            select ','+t1.FName+'-'+CONVERT(varchar(10),t1." + (FBillID == (int)EnumBillKey.CRM_CustContact ? "FEntryID" : "FID") + @") from " + Table + @" t1
	            where " + (FBillID == (int)EnumBillKey.CRM_CustContact ? "FEntryID" : "FID") + " in(" + FIDs + @")
	            for xml path('')
            )),1,1,'')+'）'," + Environment.NewLine
                + @"getdate()
            ";
            // Every SQL fragment is added to SqlParametersList rather than run straight away, so
            // all the changes go to the database through one call.
            SqlParametersList.Add(new object[] { Guid.NewGuid(), newSql }, null);
            // All team rows of the merged records are copied under main_id and then re-inserted
            // grouped. A user on several of those teams keeps one row with the highest FPower, as
            // long as the other columns match; otherwise one row is kept for each distinct
            // combination.
            newSql = @"
            if object_id('tempdb..#team') is not null Begin
            drop table #team
            End 

            select " + main_id + @" FID,FUserID,FPower,FTeamRole,FBan,FPlantArea,FDivision into #team from " + TeamTable + @"
            where FID in (" + FIDs + @")
            
            delete from " + TeamTable + " where FID in(" + FIDs + @")

            insert into " + TeamTable + @"(FID,FUserID,FPower,FTeamRole,FBan,FPlantArea,FDivision)
            select FID,FUserID,max(FPower),FTeamRole,FBan,FPlantArea,FDivision from #team 
            group by FID,FUserID,FTeamRole,FBan,FPlantArea,FDivision
            
            drop table #team
            ";
            SqlParametersList.Add(new object[] { Guid.NewGuid(), newSql }, null);
            // Customers also have binding rows in both directions. The first block moves bindings
            // owned by the merged customers, and the second moves bindings pointing at them, each
            // time dropping duplicates with group by.
            if (FBillID == (int)EnumBillKey.CRM_Customer)
            {
                newSql = @"
                if object_id('tempdb..#bind1') is not null Begin
                drop table #bind1
                End 

                select " + main_id + @" FID,FBindingID,FBingingType into #bind1 from crm_CustomerBinding
                where FID in (" + FIDs + @")
                
                delete from crm_CustomerBinding where FID in(" + FIDs + @")
                
                insert into crm_CustomerBinding(FID,FBindingID,FBingingType)
                select FID,FBindingID,FBingingType from #bind1 
                group by FID,FBindingID,FBingingType
                
                drop table #bind1
                ";
                SqlParametersList.Add(new object[] { Guid.NewGuid(), newSql }, null);

                newSql = @"
                if object_id('tempdb..#bind2') is not null Begin
                drop table #bind2
                End 

                select FID," + main_id + @" FBindingID,FBingingType into #bind2 from crm_CustomerBinding
                where FBindingID in (" + FIDs + @")
                
                delete from crm_CustomerBinding where FBindingID in(" + FIDs + @")
                
                insert into crm_CustomerBinding(FID,FBindingID,FBingingType)
                select FID,FBindingID,FBingingType from #bind2 
                group by FID,FBindingID,FBingingType
                
                drop table #bind2
                ";
                SqlParametersList.Add(new object[] { Guid.NewGuid(), newSql }, null);
            }
            //删除合并的项，以及把合并的项更新
            List<string> ListFID = FIDs.Split(',').ToList();
            // main_id is taken out of the list from here on. Example: FIDs "12,15,18" with main_id
            // "15" becomes "12,18", so the re-pointing and deletes below skip the survivor.
            ListFID.Remove(main_id);
            FIDs = string.Join(",", ListFID);
            // Fields flagged FIsIDField are skipped. The rest become parameterised assignments in
            // the update of the surviving record.
            DataTable dtBillField = GetMergeBillField(FBillID);
            string cusName = "";
            List<SqlParameter> cols = new List<SqlParameter>();
            newSql = "";
            foreach (DataRow dr in dtBillField.Rows)
            {
                if (!Convert.ToBoolean(dr["FIsIDField"]))
                {
                    // A non-empty FIDFieldName is used in place of FieldName, both as the column
                    // and as the JSON property to read.
                    string FieldName = dr["FIDFieldName"].ToString() != "" ? dr["FIDFieldName"].ToString() : dr["FieldName"].ToString();
                    if (newSql == "")
                    {
                        newSql = FieldName + "=@" + FieldName;
                    }
                    else
                    {
                        newSql = newSql + "," + FieldName + "=@" + FieldName;
                    }
                    // Every value is sent as a string parameter taken from the JSON. The FName
                    // value is also kept for the service-request name below.
                    cols.Add(new SqlParameter("@" + FieldName, meta[FieldName].ToString()));
                    if (FieldName == "FName")
                    {
                        cusName = meta[FieldName].ToString();
                    }
                }
            }
            // The update is keyed on main_id with the same FEntryID-or-FID rule used everywhere
            // else in this class.
            newSql = @" update " + Table + " set " + newSql + " where " + (FBillID == (int)EnumBillKey.CRM_CustContact ? "FEntryID" : "FID") + "=" + main_id;
            SqlParametersList.Add(new object[] { Guid.NewGuid(), newSql }, cols.ToArray());
            //转跟进记录关联修改
            newSql = @"update crm_WorkCircle set FvisitObject=" + main_id + " where FVisitType=" + FBillID.ToString() + @" and FvisitObject in(" + FIDs + @")";
            SqlParametersList.Add(new object[] { Guid.NewGuid(), newSql }, null);
            // Follow-up records and location points that referred to the merged records are moved
            // over to main_id.
            newSql = @"update crm_LocationPoint set FObject=" + main_id + " where FBillID=" + FBillID.ToString() + @" and FObject in(" + FIDs + @")";
            SqlParametersList.Add(new object[] { Guid.NewGuid(), newSql }, null);
            // For customers, contacts and service requests (both the requesting and the served
            // customer) are moved to main_id, and the served customer's stored name becomes the
            // merged FName.
            if (FBillID == (int)EnumBillKey.CRM_Customer)
            {
                newSql = @"update crm_CustContact set FID=" + main_id + @" where FID in(" + FIDs + @")";
                SqlParametersList.Add(new object[] { Guid.NewGuid(), newSql }, null);
                newSql = @"update crm_WorkServiceReq set FReqCustID=" + main_id + @" where FReqCustID in(" + FIDs + @")";
                SqlParametersList.Add(new object[] { Guid.NewGuid(), newSql }, null);
                // The customer name is bound as a parameter here. The ids are pasted in as text,
                // and IsIdList has already checked them.
                newSql = @"update crm_WorkServiceReq set FServiceCustID=" + main_id + @",FServiceCustName=@FServiceCustName where FServiceCustID in(" + FIDs + @")";
                SqlParametersList.Add(new object[] { Guid.NewGuid(), newSql }, new SqlParameter[] { new SqlParameter("@FServiceCustName", cusName) });
            }
            //删除合并的项
            newSql = @"delete from " + Table + " where " + (FBillID == (int)EnumBillKey.CRM_CustContact ? "FEntryID" : "FID") + @" in(" + FIDs + @")";
            // The merged records are deleted last, after every reference to them has been moved to
            // main_id.
            SqlParametersList.Add(new object[] { Guid.NewGuid(), newSql }, null);
            // Whatever string ExecuteSqlTranParas returns for the whole queued batch is passed
            // back as this method's result.
            return sqlHelper.ExecuteSqlTranParas(SqlParametersList);
        }
        #endregion

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        public DataSet GetOneData(int FBillID, int FID)
        {
            // An unrecognised bill id runs "select 1" and returns that one-value table.
            string sql = "select 1";
            if (FBillID == (int)EnumBillKey.CRM_Customer)//客户
            {
                sql = @"select t1.*,t2.FName FBanerName
                from view_crm_CustomerInfo t1
                left join t_User t2 on t1.FBanerID=t2.FID
                where t1.FID= " + FID.ToString();
                // Customers return two result sets: the customer row with the name of the user in
                // FBanerID, then its crm_HMIAnalysis rows.
                sql = sql + @"
                select * from crm_HMIAnalysis where FID= " + FID.ToString() + @"
                ";
            }
            else if (FBillID == (int)EnumBillKey.CRM_CustContact)//联系人
            {
                // Contacts are looked up by FEntryID, which matches the key used by the list and
                // merge code.
                sql = @"select * from view_crm_CustContact
                where FEntryID= " + FID.ToString();
            }
            else if (FBillID == (int)EnumBillKey.CRM_SaleLead)//线索
            {
                sql = @"select * from view_crm_SaleLead
                where FID= " + FID.ToString();
            }
            else if (FBillID == (int)EnumBillKey.CRM_SaleLeadSea)//线索公海
            {
                // Each sea row is returned with manager and member names and ids as
                // comma-separated strings, built with STUFF and FOR XML PATH, plus FObjectNum, the
                // number of leads assigned to that sea.
                sql = @"select t1.FID,t1.FName,t1.FNumber,t1.FMax FLeadQty,t1.FBillerDate,t1.FModifierDate,t1.FParentID,t5.FName FParentName,
                t2.FName FToUserName,t3.FName FBillerIDName,t4.FName FModifierName,t1.FReturnRule3,
                stuff((select ','+FName from t_User where FID in(select FUserID from crm_SaleLeadSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUser,
                stuff((select ','+convert(varchar,FID) from t_User where FID in(select FUserID from crm_SaleLeadSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUserNumber,
                stuff((select ','+FName from t_User where FID in(select FUserID from crm_SaleLeadSeaLeaguerUser where FID=t1.FID) for xml path('')),1,1,'') FLeaguerUser,
                stuff((select ','+convert(varchar,FID) from t_User where FID in(select FUserID from crm_SaleLeadSeaLeaguerUser where FID=t1.FID) for xml path('')),1,1,'') FLeaguerUserNumber,
                (select count(1) from crm_SaleLead where FToSeaID=t1.FID) FObjectNum,
                t1.FGoAndGetRule,t1.FGetRule,t1.FMax,t1.FClearRule1,t1.FClearRule2,t1.FReturnRule1,t1.FReturnRule2,t1.FTransferRule
                from crm_SaleLeadSea t1
                left join t_User t2 on t2.FID=t1.FToUser
                left join t_User t3 on t3.FID=t1.FBillerID
                left join t_User t4 on t4.FID=t1.FModifierID
                left join crm_SaleLeadSea t5 on t1.FParentID=t5.FID
                where t1.FID=" + FID.ToString();
            }
            else if (FBillID == (int)EnumBillKey.CRM_CustomerSea)//客户公海
            {
                sql = @"select t1.FID,t1.FName,t1.FNumber,t1.FMax FCustQty,t1.FBillerDate,t1.FModifierDate,t1.FParentID,t5.FName FParentName,
                t2.FName FToUserName,t3.FName FBillerIDName,t4.FName FModifierName,t1.FReturnRule3,
                stuff((select ','+FName from t_User where FID in(select FUserID from crm_CustomerSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUser,
                stuff((select ','+convert(varchar,FID) from t_User where FID in(select FUserID from crm_CustomerSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUserNumber,
                stuff((select ','+FName from t_User where FID in(select FUserID from crm_CustomerSeaLeaguerUser where FID=t1.FID) for xml path('')),1,1,'') FLeaguerUser,
                stuff((select ','+convert(varchar,FID) from t_User where FID in(select FUserID from crm_CustomerSeaLeaguerUser where FID=t1.FID) for xml path('')),1,1,'') FLeaguerUserNumber,
                (select count(1) from crm_Customer where FToSeaID=t1.FID) FObjectNum,
                t1.FGoAndGetRule,t1.FGetRule,t1.FMax,t1.FClearRule1,t1.FClearRule2,t1.FReturnRule1,t1.FReturnRule2,t1.FTransferRule
                from crm_CustomerSea t1
                left join t_User t2 on t2.FID=t1.FToUser
                left join t_User t3 on t3.FID=t1.FBillerID
                left join t_User t4 on t4.FID=t1.FModifierID
                left join crm_CustomerSea t5 on t1.FParentID=t5.FID
                where t1.FID=" + FID.ToString();
            }
            // Both sea queries take FID as a plain integer in the text, so they never return more
            // than the rows for that one sea id.
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }
        /// <summary>
        /// 获取公海分组
        /// </summary>
        /// <returns></returns>
        public DataSet GetSeaGroup(int FBillID, int FUserID)
        {
            // Admins get every sea. Other users get only the seas they directly manage or belong
            // to; parent and child seas are not added.
            bool _IsAdminRole = IsAdminRole(FUserID);
            // Any bill id other than the customer-sea bill reads from the lead-sea tables.
            string sql = "select FID,FName from " + (FBillID == (int)EnumBillKey.CRM_CustomerSea ? "crm_CustomerSea" : "crm_SaleLeadSea");
            if (!_IsAdminRole)
            {
                sql = sql + " where FID in(select FID from " + (FBillID == (int)EnumBillKey.CRM_CustomerSea ? "crm_CustomerSeaManageUser" : "crm_SaleLeadSeaManageUser") + " where FUserID=" + FUserID.ToString() + @") 
                or FID in(select FID from " + (FBillID == (int)EnumBillKey.CRM_CustomerSea ? "crm_CustomerSeaLeaguerUser" : "crm_SaleLeadSeaLeaguerUser") + " where FUserID=" + FUserID.ToString() + ")";
            }
            // The result is a single table of FID and FName pairs.
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }
    }
}
