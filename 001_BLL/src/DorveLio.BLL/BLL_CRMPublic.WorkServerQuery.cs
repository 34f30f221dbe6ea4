/*
 * Builds and runs T-SQL batches that return CRM customer lists, service-request lists and details,
 * and pick-lists of customers and goods, each as a DataSet from sqlHelper. The paged list methods
 * share one pattern. A visibility filter comes from the user's power level or from the rights SQL
 * returned by GetUserRightOjectID. A JSON array of Field/Compare/KeyWord conditions is turned into
 * a WHERE fragment through CompareActionText and AppendCondition. Rows are numbered with
 * ROW_NUMBER ordered by SafeOrderBy, and the batch returns a count followed by one page.
 * GetTecDirectorCompany supplies the comma-separated company ID lists used in IN clauses and flag
 * columns.
 */
using DorveLio.Help;
using DorveLio.Module;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// 获取非去经销商列表
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FPage"></param>
        /// <param name="FLimit"></param>
        /// <param name="FSolutionID"></param>
        /// <param name="FKeyWord"></param>
        /// <param name="FOrderField"></param>
        /// <param name="FAscDesc"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        public DataSet GetNotServerCustomer(int FUserID, int FPage, int FLimit, int FSolutionID, string FKeyWord, string FOrderField, string FAscDesc, int FID)
        {
            // The power level picks the ownership scope in the branches below. Only values 1 to 4
            // add a filter, so any other value leaves KeyWord empty for a non-admin.
            int power = MaxPower(FUserID, (int)EnumBillKey.CRM_Customer, "FQuery");

            // Admin status only matters for FSolutionID -1, where it skips the ownership filter
            // entirely.
            bool IsAdmin = IsAdminRole(FUserID);

            // Converts the 1-based page to 0-based for the offset. For example, page 3 with limit
            // 20 becomes 2, so rows with num > 40 (41 to 60) are returned.
            FPage--;
            string _SQLStr = "";
            string SQLStr = "";
            // Power 2 resolves the user's employee and walks t_Emp recursively down FSupEmpID. The
            // #User table it fills holds the user IDs of that employee and every subordinate at
            // any depth. MAXRECURSION 0 removes SQL Server's default limit of 100 levels.
            if (power == 2)
            {
                SQLStr = Environment.NewLine +

               "declare @FEmpID int;" +
                "select @FEmpID = FEmpID from t_User tt inner join t_Emp t2 on tt.FEmpID=t2.FID where tt.FID=" + FUserID.ToString() + Environment.NewLine +

               @";WITH T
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
            else if (power == 4)
            {
                // Power 4 starts from the org nodes the user belongs to and walks crm_OrgStructure
                // down FParentID. #User is filled with the distinct users attached to those nodes
                // or any descendant.
                SQLStr += Environment.NewLine +
                @";WITH T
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

            string byTable = "";
            string KeyWord = "";

            // The default " 1=1 " keeps the trailing "and" in the WHERE clause valid when no
            // keyword conditions are supplied.
            string AndLJWHQuery = " 1=1 ";

            // Customers are also visible through this team table, but only for rows with FBan=0.
            byTable = "crm_CustomerTeam";
            if (FKeyWord != null && FKeyWord.Trim() != "")
            {
                // FKeyWord must be a JSON array. Invalid JSON makes DeserializeObject throw, and a
                // JSON object or scalar makes the JArray cast throw.
                JArray byFields = (JArray)JsonConvert.DeserializeObject(FKeyWord);
                if (FKeyWord != "" && byFields.Count > 0)
                {
                    string byQuery2 = "";
                    for (int i = 0; i < byFields.Count; i++)
                    {
                        // The first condition seeds the expression and each later one is merged
                        // through AppendCondition. For three elements the result is
                        // AppendCondition(AppendCondition(c1, c2), c3).
                        if (byQuery2 == "")
                            byQuery2 = CompareActionText(byFields[i]["Field"].ToString(), byFields[i]["Compare"].ToString(), byFields[i]["KeyWord"].ToString());
                        else
                            byQuery2 = AppendCondition(byQuery2, CompareActionText(byFields[i]["Field"].ToString(), byFields[i]["Compare"].ToString(), byFields[i]["KeyWord"].ToString()));
                    }
                    // Parentheses keep the merged conditions together as one operand after " and
                    // ".
                    AndLJWHQuery = byQuery2 == "" ? AndLJWHQuery : "(" + byQuery2 + ")";
                }
            }


            _SQLStr += Environment.NewLine + @"select FID,FNumber,FName,FType,FTypeText,FToUserName,FToSeaName,FDeptName,FUsageLevelText,FRelationStatusText,FPhone,FProvinceText,FCityText,FCountyText,FAddress,FTradeText,FFormText,FBillerName,FBillerDate,FBan,FLongitude,FLatitude 
                from view_crm_CustomerInfo t1 ";
            // FSolutionID selects a preset view. -1 scopes by power, -2 shows customers owned by
            // the user, -3 shows customers shared with the user through an unbanned team row, and
            // -4 shows owned customers not recently visited. Any other value returns nothing.
            if (FSolutionID == -1)
            {
                if (!IsAdmin)
                {
                    // Power 1: customers the user owns or shares through the team table.
                    if (power == 1)
                    {
                        //查看自己负责的
                        KeyWord = "and (t1.FToUser=" + FUserID.ToString() + " or t1.FID in(select DISTINCT FID from " + byTable + " where FUserID=" + FUserID.ToString() + " and FBan=0))";
                    }
                    else if (power == 2)
                    {
                        //查询下级用户与自己
                        KeyWord = "and (t1.FToUser in (select FID from #User) or t1.FID in(select DISTINCT FID from " + byTable + " where FUserID in(select FID from #User) and FBan=0))";
                    }
                    else if (power == 3)
                    {
                        // Power 3 adds customers owned by any user listed under the same org nodes
                        // as the current user. This is one level only, with no recursion into
                        // child nodes.
                        KeyWord = @"and (t1.FToUser=" + FUserID + " or t1.FID in(select DISTINCT FID from " + byTable + " where FUserID=" + FUserID + " and FBan=0)" +
               @" or t1.FToUser in(select FUserID from crm_OrgStructureEntry where FID in(select FID from crm_OrgStructureEntry where FUserID=" + FUserID.ToString() + ")))";
                    }
                    else if (power == 4)
                    {
                        //查找本公司用户
                        KeyWord = "and (t1.FToUser=" + FUserID.ToString() + " or t1.FID in(select DISTINCT FID from " + byTable + " where FUserID=" + FUserID.ToString() + " and FBan=0) or t1.FToUser in(select FUserID from #User))";
                    }
                }
            }
            else if (FSolutionID == -2)
            {
                // This preset ignores the power level and admin role.
                KeyWord = "and t1.FToUser=" + FUserID.ToString();
            }
            else if (FSolutionID == -3)
            {
                KeyWord = "and t1.FID in(select FID from " + byTable + " where FUserID=" + FUserID.ToString() + " and FBan=0)";
            }
            //查询7天未拜访客户
            else if (FSolutionID == -4)
            {
                // Both tests must hold: FGetTime is more than 7 days old, and no crm_WorkCircle
                // row with FType=1 and FVisitType=1 exists for the customer within the last 7
                // days. Example: assigned 10 days ago with the last visit 8 days ago means the
                // customer is included.
                KeyWord = @"and t1.FToUser=" + FUserID.ToString() + " and DateDiff(dd,FGetTime,getdate())>7 " +
                   "and (select COUNT(1) from crm_WorkCircle where FType=1 and FVisitType=1 " +
                "and FvisitObject=t1.FID and DateDiff(dd,FDateTime,getdate())<=7)<1";
            }
            else
            {
                // 1=2 makes the page empty while the count result set is still returned, with
                // zero.
                KeyWord = "and 1=2";
            }

            // Excludes the customer whose ID is FID and every row with FType 3.
            _SQLStr += " where 1=1 and t1.FID<>" + FID.ToString() + " and FType!=3 " + KeyWord + " and " + AndLJWHQuery;

            // The #User-building prefix is placed before the numbering query so that #User exists
            // when the ownership filter reads it.
            _SQLStr = SQLStr + Environment.NewLine + "select ROW_NUMBER()over(order by " + SafeOrderBy(FOrderField, FAscDesc) + ") num,* \r\n            into #table from (" + Environment.NewLine + _SQLStr + ")t0 " + Environment.NewLine;
            _SQLStr += " select * into #res from #table " + Environment.NewLine;
            // Two result sets follow: the total count, then the page of at most FLimit rows in num
            // order.
            _SQLStr += "select count(1) [count] from #res " + Environment.NewLine + " \r\n            select top " +

                FLimit.ToString() + " * from #res where num>" + (FPage * FLimit).ToString() + " order by num";
            // Each drop is guarded by object_id because #user only exists for power 2 or 4.
            _SQLStr += Environment.NewLine + "if object_id('tempdb..#table') is not null Begin\r\n            drop table #table\r\n            End ";
            _SQLStr += Environment.NewLine + "if object_id('tempdb..#user') is not null Begin\r\n            drop table #user\r\n            End ";
            _SQLStr += Environment.NewLine + "if object_id('tempdb..#res') is not null Begin\r\n            drop table #res\r\n            End ";
            _SQLStr += Environment.NewLine + "if object_id('tempdb..#dept') is not null Begin\r\n            drop table #dept\r\n            End ";

            SqlParameter[] parameter ={
                new SqlParameter("@FKeyWord","%"+ FKeyWord +"%")
            };
            return sqlHelper.GetDataSet(_SQLStr, parameter, CommandType.Text);
        }

        /// <summary>
        /// 获取经销商查询客户列表
        /// </summary>
        /// <param name="FPage"></param>
        /// <param name="FLimit"></param>
        /// <param name="FKeyWord"></param>
        /// <param name="FOrderField"></param>
        /// <param name="FAscDesc"></param>
        /// <returns></returns>
        public DataSet GetDealerReferencesList(int FPage, int FLimit, string FKeyWord, string FOrderField, string FAscDesc)
        {
            // Same 1-based to 0-based page conversion as above.
            FPage--;
            string _SQLStr = "";
            string SQLStr = "";

            string AndLJWHQuery = " 1=1 ";

            // Null becomes empty, so the JSON parsing below is skipped for missing keywords.
            FKeyWord = FKeyWord == null ? "" : FKeyWord.Trim();

            if (FKeyWord.Trim() != "")
            {
                JArray byFields = (JArray)JsonConvert.DeserializeObject(FKeyWord);
                if (FKeyWord != "" && byFields.Count > 0)
                {
                    string byQuery2 = "";
                    for (int i = 0; i < byFields.Count; i++)
                    {
                        if (byQuery2 == "")
                            byQuery2 = CompareActionText(byFields[i]["Field"].ToString(), byFields[i]["Compare"].ToString(), byFields[i]["KeyWord"].ToString());
                        else
                            byQuery2 = AppendCondition(byQuery2, CompareActionText(byFields[i]["Field"].ToString(), byFields[i]["Compare"].ToString(), byFields[i]["KeyWord"].ToString()));
                    }
                    AndLJWHQuery = byQuery2 == "" ? AndLJWHQuery : "(" + byQuery2 + ")";
                }
            }

            // FToCustName joins the names of every crm_Customer whose FDealerReferences is this
            // t_Customer row. STUFF(...,1,1,'') strips the leading comma, turning ",A,B" into
            // "A,B".
            _SQLStr += @"
            select t1.FID,t1.FNumber,t1.FName,t1.FPhone,t1.FBillerDate,
			stuff((select ','+FName from crm_Customer where FDealerReferences=t1.FID for xml path('')),1,1,'') FToCustName
			from t_Customer t1 left join crm_customer t2 on t1.FID=t2.FDealerReferences and t2.FDealerReferences is null 
            ";
            _SQLStr = SQLStr + Environment.NewLine + "select ROW_NUMBER()over(order by " + SafeOrderBy(FOrderField, FAscDesc) + ") num,* \r\n            into #table from (" + Environment.NewLine + _SQLStr + ")t0" + Environment.NewLine;
            // Here the keyword filter runs against #table, so Field names in the conditions refer
            // to the projected columns (FID, FNumber, FName, FPhone, FBillerDate, FToCustName,
            // num).
            _SQLStr += " select * into #res from #table where " + AndLJWHQuery + Environment.NewLine;
            _SQLStr += "select count(1) [count] from #res " + Environment.NewLine + " \r\n            select top " +

                FLimit.ToString() + " * from #res where num>" + (FPage * FLimit).ToString() + " order by num";
            _SQLStr += Environment.NewLine + "if object_id('tempdb..#table') is not null Begin\r\n            drop table #table\r\n            End ";
            _SQLStr += Environment.NewLine + "if object_id('tempdb..#res') is not null Begin\r\n            drop table #res\r\n            End ";

            SqlParameter[] parameter ={
                new SqlParameter("@FKeyWord","%%")
            };
            return sqlHelper.GetDataSet(_SQLStr, parameter, CommandType.Text);
        }

        /// <summary>
        /// 获取服务申请列表
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <param name="Group">
        /// 查询分组
        /// -1、-3、-5：全部可见申请
        /// -2：指派给当前用户的申请
        /// -6：指派给当前用户且派工服务中（FServiceStatus = 4）的申请
        /// 其他：返回空数据集
        /// </param>
        /// <param name="KeyWord"></param>
        /// <param name="OrderField"></param>
        /// <param name="AscDesc"></param>
        /// <param name="FCustID">客户ID</param>
        /// <returns></returns>
        public DataSet GetWorkServerList(int FUserID, int Page, int Limit, int Group, string KeyWord, string OrderField, string AscDesc, long FCustID = 0)
        {
            // Converts the 1-based page to 0-based.
            Page--;
            string SQLStr = "";
            string sec = "";

            // Unrecognised groups return a DataSet with no tables at all, so callers must not
            // index Tables[0] blindly.
            switch (Group)
            {
                case -2:
                    // t5 only joins where the current user is the tech user on a plan entry, so
                    // this keeps requests assigned to the user.
                    sec = "  and t5.FPlanID is not null ";
                    break;
                case -3:
                    sec = "";
                    break;
                case -6:
                    sec = " and t5.FPlanID is not null and t1.FServiceStatus=4 ";
                    break;
                case -5:
                case -1:
                    break;
                default:
                    return new DataSet();
            }

            // The returned SQL is prepended to this batch. The rest of the batch reads
            // #userRightOject (FID, FBillID) from it and drops that table at the end.
            string byRightOject = GetUserRightOjectID(FUserID, (int)EnumBillKey.CRM_Customer, false);
            //技术总监负责的分公司
            string byTecDirector = GetTecDirectorCompany(FUserID, "FTecDirector");

            // A request enters #workserver if its service or requesting customer appears in the
            // rights table with FBillID 53, or the user is assigned on a plan entry, or its
            // from-company or company is in the director list. DISTINCT collapses duplicates
            // produced by the plan joins. Longitude, latitude and company come from t7, which
            // joins only through t6, so they are null when the service customer is not in the
            // rights table.
            byRightOject += @"
            if object_id('tempdb..#workserver') is not null Begin
                drop table #workserver
            End 
            if object_id('tempdb..#ret2') is not null Begin
                drop table #ret2
            End 
            
            select * into #workserver from
			(
                select distinct  t1.FServiceNo,t1.FID,t1.FReqCustID,t2.FName FReqCustName,t1.FSubmit,t1.FSubmitDate,t1.FServiceStatus,
				t1.FServiceCustName,t1.FServiceCustID,t1.FAddress,t7.FLongitude,t7.FLatitude,t7.FCompanyID FSerCompanyID,
				case t1.FServiceStatus when 1 then '提交' when 2 then 'ts确认' when 3 then '提交' when 4 then '派工服务中' when 5 then '转技术型销售' when 9 then '已结单' else '状态异常' end FServiceStatusText,
                t1.FContacts,t1.FTelPhonoe,t1.FDate,case when t8.FID is null then 0 else 1 end IsSeeReqCustomer,case when t6.FID is null then 0 else 1 end IsSeeServerCustomer
                from crm_WorkServiceReq t1
                left join crm_Customer t2 on t2.FID=t1.FReqCustID 
                --left join #userRightOject t3 on t3.FID=t2.FID
                left join crm_WorkServicePlan t4 on t1.FID=t4.FWorkServiceID
                left join crm_WorkServicePlan_Entry t5 on t4.FEntryID=t5.FPlanID and t5.FTechUserID=" + FUserID + @"
                left join #userRightOject t6 on t6.FID=t1.FServiceCustID and t6.FBillID=53
                left join crm_Customer t7 on t6.FID=t7.FID 
                left join #userRightOject t8 on t8.FID=t1.FReqCustID and t8.FBillID=53
                where 1=1 " + (FCustID == 0 ? "" : " and (FReqCustID=" + FCustID.ToString() + " or FServiceCustID=" + FCustID.ToString() + ")") + " and (/*t3.FID is not null or*/ t6.FID is not null or t8.FID is not null or t5.FPlanID is not null or FFromCompany in(" + byTecDirector + ") or t1.FCompany in(" + byTecDirector + ")) " + sec + @"
            ) tab";
            // With FCustID 0 no customer filter is added; otherwise the customer may be either the
            // requester or the service customer.
            SQLStr = "";
            // Skips parsing when KeyWord is null, empty or the two-character JSON string "" (two
            // double quotes).
            if (KeyWord != null && KeyWord != "" && KeyWord != "\"\"")
            {
                JArray byFields = (JArray)JsonConvert.DeserializeObject(KeyWord);
                string byQuery2 = "";
                for (int i = 0; i < byFields.Count; i++)
                {
                    if (byQuery2 == "")
                        byQuery2 = CompareActionText(byFields[i]["Field"].ToString(), byFields[i]["Compare"].ToString(), byFields[i]["KeyWord"].ToString());
                    else
                        byQuery2 = AppendCondition(byQuery2, CompareActionText(byFields[i]["Field"].ToString(), byFields[i]["Compare"].ToString(), byFields[i]["KeyWord"].ToString()));
                }
                // Produces an " and (...)" suffix, or nothing when the array is empty.
                SQLStr = byQuery2 == "" ? "" : " and (" + byQuery2 + ")";
            }
            // Example: Limit 10, Page 2 becomes 1 after the decrement, so rows with rownumber > 10
            // are returned. The final drops run unguarded because every temp table is certain to
            // exist at that point.
            byRightOject += Environment.NewLine + "select row_number()over(order by " + SafeOrderBy(OrderField, AscDesc) + ") rownumber,* into #ret2 from #workserver where 1=1 " + SQLStr + @"
            select count(1) [count] from #ret2
            select top " + Limit + " * from #ret2 where rownumber > " + (Limit * Page) +" order by rownumber  \r\n              drop table #ret2\r\n\t\t\t  drop table #workserver\r\n              drop table #userRightOject\r\n              ";

            return sqlHelper.GetDataSet(byRightOject);
        }

        /// <summary>
        /// 查询可看的分公司营销总监和技术总监
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="Type">Type=FTecDirector 查询是否是技术总监，Type=FExeDirector 查询是否营销总监</param>
        /// <returns></returns>
        public string GetTecDirectorCompany(int FUserID, string Type = "FTecDirector")
        {
            // An admin gets "1" whatever Type is requested.
            if (IsAdminRole(FUserID)) return "1";

            // Type is concatenated as a column name of crm_OrgStructureEntry, so only word
            // characters are accepted; anything else yields "0".
            if (Type == null || !Regex.IsMatch(Type, @"^\w+$")) return "0";

            // For each org entry where the user has the Type flag set, this finds the root node
            // (FParentID=0) sharing the entry node's FCreateOrgID. The root IDs are joined with
            // commas, for example "5,9".
            string SQLStr = @"
            select stuff((
			(
				select ','+CONVERT(varchar(10),t3.FID) from crm_OrgStructureEntry t1
				left join crm_OrgStructure t2 on t1.FID=t2.FID
				left join crm_OrgStructure t3 on t2.FCreateOrgID=t3.FCreateOrgID and t3.FParentID=0
                where FUserID=" + FUserID.ToString() + " and t1." + Type + @"=1
                for xml path('')
			)),1,1,'') 
            ";

            DataTable dt = sqlHelper.ExecuteQuery(SQLStr);

            // A NULL result converts to an empty string and becomes "0", so callers always receive
            // a non-empty list usable in IN(...).
            if (dt.Rows.Count > 0)
            {
                string ret = dt.Rows[0][0].ToString();
                if (ret != "") return ret;
                else return "0";
            }
            else
                return "0";
        }

        /// <summary>
        /// 获取服务申请详情数据
        /// </summary>
        /// <param name="FID">服务申请FID</param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public DataSet GetOneWorkServerData(int FID, int FUserID)
        {
            // Returns four result sets in order: the request joined with its dispatch, the product
            // entries, the image rows and the dealer comments. FSerUserID and FSerUserName list
            // the users tied to the request for the service customer. FIsShowCodeBtn is 1 only
            // during the 7 days after FStatementDate. IsTecDirector and IsExeDirector carry the
            // company list text, "0" meaning no such role. Both lookups run as separate queries
            // while this string is built.
            string SQLStr = @"
            --服务申请主体信息，问题描述与解决方案
            select t1.*,t2.*,t3.FName FReqCustName,t3.FPhone FReqCustPhone,t4.FLongitude,t4.FLatitude,t4.FCompanyID FSerCompanyID,t5.FName FCompanyName,
			stuff((select ','+convert(nvarchar(10),tu.FID) from crm_WorkServiceReq_User tw inner join t_User tu on tw.FUserID=tu.FID where tw.FWorkServiceID=t1.FID and FObjectID=t1.FServiceCustID for xml path('')),1,1,'') FSerUserID,
            stuff((select ','+tu.FName from crm_WorkServiceReq_User tw inner join t_User tu on tw.FUserID=tu.FID where tw.FWorkServiceID=t1.FID and FObjectID=t1.FServiceCustID for xml path('')),1,1,'') FSerUserName,
			case when FStatementDate is null then 0 when getdate()<DATEADD(DD,7,FStatementDate) then 1 else 0 end FIsShowCodeBtn,isnull('" +

                           GetTecDirectorCompany(FUserID, "FTecDirector") + @"',0) IsTecDirector,isnull('" + GetTecDirectorCompany(FUserID, "FExeDirector") + @"',0) IsExeDirector
            from crm_WorkServiceReq t1 left join crm_WorkServiceDispatch t2 on t1.FID=t2.FWorkServiceID
            left join crm_Customer t3 on t1.FReqCustID=t3.FID
			left join crm_Customer t4 on t1.FServiceCustID=t4.FID
			left join crm_OrgStructure t5 on t1.FCompany=t5.FID

            
            where t1.FID=" + FID + @"
           
            --[分录]产品信息
            select * from crm_WorkServiceReq_Entry where FWorkServiceID=" + FID + @"
          
            --[分录]图片路径表
            select * from crm_WorkServiceImages where FWorkServiceID=" + FID + @" 

            --[分录]经销商评论
            select t1.*,t2.FName FCustName from crm_WorkServerComment t1
            left join t_Customer t2 on t1.FCustID=t2.FID
            where FWorkServerID=" + FID + @"
            ";
            return sqlHelper.GetDataSet(SQLStr);
        }

        /// <summary>
        /// 获取服务申请选择客户列表
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="QueryPlatform">查询平台 PC 或 WeChat</param>
        /// <param name="Page"></param>
        /// <param name="Search"></param>
        /// <param name="ApplyID"></param>
        /// <param name="CustID">客户ID</param>
        /// <returns></returns>
        public DataSet GetCustomerList(int FUserID, string QueryPlatform, int Page, string Search, long ApplyID, long CustID = 0)
        {
            // Converts the 1-based page to 0-based for the WeChat paging.
            Page--;
            // The rights SQL must come first because #cust is built by joining #userRightOject.
            string byRightOject = GetUserRightOjectID(FUserID, (int)EnumBillKey.CRM_Customer, true);
            Search = Search == null ? "" : Search.Trim();

            // #cust holds every customer in the rights table. FAffiliatedCustID is the comma list
            // of its binding IDs of type 0. The rights table is dropped once #cust exists.
            byRightOject += @"
            if object_id('tempdb..#cust') is not null Begin
            drop table #cust
            End 
            select t1.FID id,t1.FName [name],FAddress,FBillerDate,
            stuff((select ','+convert(varchar(19),FBindingID) from (select FBindingID from crm_CustomerBinding tb where tb.FID=t1.FID and tb.FBingingType=0) tab for xml path('')),1,1,'') FAffiliatedCustID,
            FCompanyID into #cust from crm_Customer t1
            inner join #userRightOject t2 on t1.FID=t2.FID 
            /*union
            select t3.FID id,t3.FName [name],t3.FAddress,t3.FBillerDate,
            stuff((select ','+convert(varchar(19),FBindingID) from (select FBindingID from crm_CustomerBinding tb where tb.FID=t3.FID and tb.FBingingType=0) tab for xml path('')),1,1,'') FAffiliatedCustID,
            t3.FCompanyID from crm_Customer t3
            inner join #userRightOject t4 on t4.FID=t3.FID
            inner join #userRightOject t5 on t3.FAffiliatedCustID=t5.FID*/
            order by id desc
            drop table #userRightOject
            
            ";
            SqlParameter[] parameter;
            // PC returns every visible customer unpaged, each with its most recent contact by
            // FBillerDate. The phone falls back to the mobile number when FPhone is null.
            if (QueryPlatform == "PC")
            {
                byRightOject += @"
                select t1.id,t1.[name],t1.FAddress,t1.FAffiliatedCustID,t1.FCompanyID,t2.FName FContacts,/*t2.FDeptName FDept,*/t3.FName FDept,t2.FPost,t2.FPlantArea,t2.FDivision,
				case when t2.FPhone is not null then t2.FPhone else t2.FMobilePhone end FPhone
                from #cust t1 
                outer apply(select top 1 * from crm_CustContact where FID=t1.id order by FBillerDate desc) as t2 
	            left join t_SubMessage t3 on t3.FID=t2.FAuxiliaryDeptID
                drop table #cust
                ";
            }
            else if (QueryPlatform == "WeChat")
            {
                //客户的，地址，电话，联系人，部门模糊查询
                string strWhere = @"
                and (t1.[name] like @Search or t1.FAddress like @Search or t2.FPhone like @Search or t2.FName like @Search or t2.FDeptName like @Search)
                ";
                // WeChat returns 20 rows per page ordered by id descending. Page 0 gives num 1 to
                // 20 and page 1 gives 21 to 40. Numbering happens after the ApplyID, CustID and
                // search filters, so pages are dense.
                byRightOject += @"
                select top 20 * from(
                select row_number()over(order by t1.id desc) num,t1.*,t2.FName FContacts,/*t2.FDeptName FDept,*/t4.FName FDept,t2.FPost,t2.FPlantArea,t2.FDivision,
				case when t2.FPhone is not null then t2.FPhone else t2.FMobilePhone end FPhone
                from #cust t1 
                left join crm_CustomerBinding t3 on t1.id=t3.FID and t3.FBingingType=0 and t3.FBindingID=" + ApplyID.ToString() + @" 
                outer apply(select top 1 * from crm_CustContact where FID=t1.id order by FBillerDate desc) as t2 
	            left join t_SubMessage t4 on t4.FID=t2.FAuxiliaryDeptID
                where 1=1 " +

                (CustID == 0 ? "" : " and t1.id=" + CustID.ToString() + " ")

                + " " +

                (ApplyID != 0 ? " and (t3.FID is not null or t1.id=" + ApplyID.ToString() + ") " : "") +

                (Search != null && Search != "" ? (Search.Trim() != "" ? strWhere : "") : "") +
                @"
                )a where a.num>20*" + Page.ToString() + @"
                drop table #cust
                ";
            }
            else return new DataSet();

            // Wraps the search text in % for a contains-match LIKE. The LIKE clause itself is only
            // appended when the search is non-empty.
            parameter = new SqlParameter[]{
                new SqlParameter("@Search","%"+ Search +"%")
            };

            return sqlHelper.GetDataSet(byRightOject, parameter);

        }

        /// <summary>
        /// 获取服务申请选择物料列表
        /// </summary>
        /// <param name="QueryPlatform">查询平台 PC 或 WeChat</param>
        /// <param name="Page"></param>
        /// <param name="Search"></param>
        /// <returns></returns>
        public DataSet GetWorkServerGoods(string QueryPlatform, int Page, string Search)
        {
            // Converts the 1-based page to 0-based.
            Page--;
            Search = Search == null ? "" : Search.Trim();
            string SQl = "";
            switch (QueryPlatform)
            {
                case "PC":
                    // PC returns two result sets ordered by FNumber: the first 15 goods, then the
                    // full list.
                    SQl = @"    
                    select top 15 tt.FID,tt.FNumber,tt.FName,isnull(tt.FModel,'-') FModel,isnull(t2.FName,'-') FClassName from t_Goods tt left join t_ItemClass t2 on tt.FItemClassID=t2.FID
                    order by tt.FNumber
                    select tt.FID,tt.FNumber,tt.FName,isnull(tt.FModel,'-') FModel,isnull(t2.FName,'-') FClassName from t_Goods tt left join t_ItemClass t2 on tt.FItemClassID=t2.FID
                    order by tt.FNumber";
                    break;
                case "WeChat":
                    //strWhere模糊查询
                    string strWhere = "where tt.FName like @Search or tt.FNumber like @Search or t2.FName like @Search or tt.FModel like @Search or tt.FWordKey like @Search";
                    // WeChat pages 20 goods at a time. A non-empty search matches name, number,
                    // class name, model or FWordKey.
                    SQl = @"
                    select top 20 * from 
                    (
						select row_number()over(order by tt.FNumber) num,tt.FID id,tt.FNumber,tt.FName [name],isnull(tt.FModel,'-') FModel,isnull(t2.FName,'-') FClassName  
                        from t_Goods tt left join t_ItemClass t2 on tt.FItemClassID=t2.FID 
                        " + ((Search != "" && Search != null) ? (Search.Trim() != "" ? strWhere : "") : "") + @"
                    )a where a.num>20*" + Page.ToString() + @"
                    ";
                    break;
                default:
                    // An unknown platform yields a DataSet with no tables.
                    return new DataSet();
            }

            SqlParameter[] parameter ={
                 new SqlParameter("@Search","%"+ Search +"%")
            };
            return sqlHelper.GetDataSet(SQl, parameter);
        }

        /// <summary>
        /// 获取新生成的服务单号
        /// </summary>
        /// <returns></returns>
        public string GetSP_WorkServerNo(string Date)
        {
            // Date is passed as a parameter, with null sent as an empty string.
            string SQLStr = "exec [SP_WorkServerNo] @Date";

            SqlParameter[] parameter ={
                new SqlParameter("@Date", Date ?? "")
            };
            // Returns the first column of the first row. If the procedure returns no row, the
            // indexing throws.
            return sqlHelper.GetDataSet(SQLStr, parameter, CommandType.Text).Tables[0].Rows[0][0].ToString();
        }

        /// <summary>
        /// 判断服务申请状态
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="FServiceStatus"></param>
        /// <returns></returns>
        bool GetWorkServerStatic(string FID, string FServiceStatus)
        {
            // FID must be comma-separated integers with optional spaces, such as "12, 15". Any
            // other value returns false without querying.
            if (FID == null || !Regex.IsMatch(FID, @"^\s*\d+(\s*,\s*\d+)*\s*$")) return false;

            string SQLStr = "select FServiceStatus from crm_WorkServiceReq where FID in(" + FID + ") and (FServiceStatus=" + FServiceStatus + ")";
            try
            {
                // Only rows whose status equals FServiceStatus come back.
                DataTable dt = sqlHelper.ExecuteQuery(SQLStr, CommandType.Text);
                //判断为空
                if (dt.Rows.Count < 1) return false;

                // Returns true only if every listed ID matched. "12,15" needs two rows. A repeated
                // ID such as "12,12" splits into two parts but IN returns one row, so the result
                // is false.
                if (FID.Split(',').Length == dt.Rows.Count)
                    return true;
                else
                    return false;

            }
            catch (Exception)
            {
                // Any query failure is reported as false rather than thrown.
                return false;
            }
        }

        /// <summary>
        /// 排序字段与排序方向
        /// </summary>
        /// <param name="OrderField"></param>
        /// <param name="AscDesc"></param>
        /// <returns></returns>
        static string SafeOrderBy(string OrderField, string AscDesc)
        {
            // Null becomes empty and is trimmed. A field must consist only of word characters,
            // dots or brackets, such as "t1.FName" or "[name]"; otherwise, including when empty or
            // containing a space, it falls back to "FID".
            OrderField = OrderField == null ? "" : OrderField.Trim();
            if (!Regex.IsMatch(OrderField, @"^[\w\.\[\]]+$")) OrderField = "FID";
            AscDesc = AscDesc == null ? "" : AscDesc.Trim();
            // The direction may be asc or desc in any case, or empty; anything else becomes empty,
            // which SQL treats as ascending. Example: (" FName ", "DESC") returns "FName DESC",
            // and (null, null) returns "FID " with a trailing space.
            if (!Regex.IsMatch(AscDesc, @"^(?i:asc|desc)?$")) AscDesc = "";
            return OrderField + " " + AscDesc;
        }
    }
}
