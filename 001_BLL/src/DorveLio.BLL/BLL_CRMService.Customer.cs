/*
 * Builds and runs SQL Server statements for the customer and contact records of the CRM service.
 * One method inserts or updates a customer from a JSON payload, and the others read customer
 * lists, single customers, lookup names and contact lists. Each method assembles its SQL as a
 * string, adds SqlParameter values where user text is involved, and passes it to the shared
 * sqlHelper. The write goes through ExecuteSqlTranParas as a dictionary batch, and the reads go
 * through GetDataSet. The list methods drop any leftover #table, fill it with numbered rows,
 * return a count table and then one page of rows, and drop #table again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DorveLio.Module;
using DorveLio.Common;

namespace DorveLio.BLL
{
    public partial class BLL_CRMService
    {
        /// <summary>
        /// 操作一个客户
        /// </summary>
        /// <param name="_action">操作行为</param>
        /// <param name="Data">获取的对象</param>
        /// <param name="CustomerID">客户ID</param>
        /// <param name="FUserID">操作用户</param>
        /// <param name="FromPage">来至哪个页面</param>
        public object OperationOneCustomer(string _action, string Data, int CustomerID, int FUserID, string FromPage)
        {
            // Data must be a JSON object holding every key read below (custtype, FDeptVal,
            // companyid, number, name, cat_PCC, Sea, IsDeal and the text fields), because the
            // JObject indexer yields null for a missing key and the ToString call on it would then
            // throw.
            JObject jsonData = (JObject)JsonConvert.DeserializeObject(Data);

            // Each key is an array of a fresh Guid and the SQL text, and its value is the
            // parameter array for that statement; this method adds only one entry.
            Dictionary<object[], SqlParameter[]> mydictionary = new Dictionary<object[], SqlParameter[]>();

            string Sql = "";
            SqlParameter[] Params;

            #region 判断新增或修改

            // _action selects the statement: "新增" inserts and "修改" updates. Any other value
            // returns "Error" without touching the database. Inside each branch, custtype 1 and 2
            // choose different column sets, and any other custtype also returns "Error".
            if (_action == "新增")
            {
                #region 客户
                if (Convert.ToInt32(jsonData["custtype"].ToString()) == 1)//1
                {
                    // The type 1 insert writes the agent level, main products and agent brand
                    // columns but not the exactness, relation and market/HMI/PLC/VFD tag columns.
                    // FGetStatus is computed in SQL from @FToUser: 0 when no owner is passed, 1
                    // otherwise.
                    Sql = " \r\n                    insert into crm_Customer(FGetStatus,FType,FDeptID,FCompanyID,FNumber,FName,FBillerID,FBillerDate,FToUser,FUsageLevel,FTrade,FForm,FNote,FMobilePhone,FPhone,FFax,FEmail,FWebsite,FAddress,FProvince,FCity,FCounty,FToSeaID,FIsDeal,FLatitude,FLongitude,FMapLocation,FAgentLevel,FMainProducts,FAgentBrand) \r\n                    values(case when @FToUser is null then 0 else 1 end,@FType,@FDeptID,@FCompanyID,@FNumber,@FName,@FBillerID,@FBillerDate,@FToUser,@FUsageLevel,@FTrade,@FForm,@FNote,@FMobilePhone,@FPhone,@FFax,@FEmail,@FWebsite,@FAddress,@FProvince,@FCity,@FCounty,@FToSeaID,@FIsDeal,@FLatitude,@FLongitude,@FMapLocation,@FAgentLevel,@FMainProducts,@FAgentBrand)";
                } 
                #endregion
                #region 客代
                else if (Convert.ToInt32(jsonData["custtype"].ToString()) == 2)//2
                {
                    // The type 2 insert swaps those column sets: it writes FIsExact,
                    // FRelationStatus, FMarketAc, FHMI, FPLC and FVFD and leaves out the three
                    // agent columns.
                    Sql = " \r\n                    insert into crm_Customer(FGetStatus,FType,FDeptID,FCompanyID,FNumber,FName,FBillerID,FBillerDate,FToUser,FUsageLevel,FIsExact,FRelationStatus,FTrade,FMarketAc,FHMI,FPLC,FVFD,FForm,FNote,FMobilePhone,FPhone,FFax,FEmail,FWebsite,FAddress,FProvince,FCity,FCounty,FToSeaID,FIsDeal,FLatitude,FLongitude,FMapLocation) \r\n                    values(case when @FToUser is null then 0 else 1 end,@FType,@FDeptID,@FCompanyID,@FNumber,@FName,@FBillerID,@FBillerDate,@FToUser,@FUsageLevel,@FIsExact,@FRelationStatus,@FTrade,@FMarketAc,@FHMI,@FPLC,@FVFD,@FForm,@FNote,@FMobilePhone,@FPhone,@FFax,@FEmail,@FWebsite,@FAddress,@FProvince,@FCity,@FCounty,@FToSeaID,@FIsDeal,@FLatitude,@FLongitude,@FMapLocation)";
                } 
                #endregion
                else
                {
                    return "Error";
                }
            }
            else if (_action == "修改")
            {
                // Checks the user's right to edit this customer against crm_Customer and its team
                // table crm_CustomerTeam. Any answer other than "OK" is returned to the caller
                // unchanged and nothing is written.
                string IsBan = IsBanAndPower("crm_Customer", "crm_CustomerTeam", FUserID, CustomerID.ToString());

                if (IsBan == "OK")
                {
                    #region 客户
                    if (Convert.ToInt32(jsonData["custtype"].ToString()) == 1)//1
                    {
                        // The update leaves FDeptID, FBillerID, FBillerDate, FToUser and
                        // FGetStatus as they are and stamps the modifier and modify date. It
                        // targets the row whose FID equals CustomerID, which is written into the
                        // SQL text as a number rather than passed as a parameter.
                        Sql = @"
                        update crm_Customer set FType=@FType,FCompanyID=@FCompanyID,FNumber=@FNumber,FName=@FName,FModifierID=@FModifierID,FModifierDate=@FModifierDate,FUsageLevel=@FUsageLevel,
                        FTrade=@FTrade,FForm=@FForm,FNote=@FNote,FMobilePhone=@FMobilePhone,FPhone=@FPhone,FFax=@FFax,FEmail=@FEmail,FWebsite=@FWebsite,FAddress=@FAddress,FProvince=@FProvince,FCity=@FCity,FCounty=@FCounty,FToSeaID=@FToSeaID,
                        FIsDeal=@FIsDeal,FLatitude=@FLatitude,FLongitude=@FLongitude,FMapLocation=@FMapLocation,FAgentLevel=@FAgentLevel,FMainProducts=@FMainProducts,FAgentBrand=@FAgentBrand where FID=" + CustomerID.ToString();

                        
                    }
                    #endregion
                    #region 客代
                    else if (Convert.ToInt32(jsonData["custtype"].ToString()) == 2)//2
                    {
                        // Same as the type 1 update, but with the type 2 column set instead of the
                        // agent columns.
                        Sql = @"
                        update crm_Customer set FType=@FType,FCompanyID=@FCompanyID,FNumber=@FNumber,FName=@FName,FModifierID=@FModifierID,FModifierDate=@FModifierDate,FUsageLevel=@FUsageLevel,FIsExact=@FIsExact,FRelationStatus=@FRelationStatus,
                        FTrade=@FTrade,FMarketAc=@FMarketAc,FHMI=@FHMI,FPLC=@FPLC,FVFD=@FVFD,FForm=@FForm,FNote=@FNote,FMobilePhone=@FMobilePhone,FPhone=@FPhone,FFax=@FFax,FEmail=@FEmail,FWebsite=@FWebsite,FAddress=@FAddress,
                        FProvince=@FProvince,FCity=@FCity,FCounty=@FCounty,FToSeaID=@FToSeaID,FIsDeal=@FIsDeal,FLatitude=@FLatitude,FLongitude=@FLongitude,FMapLocation=@FMapLocation where FID=" + CustomerID.ToString();
                    }
                    #endregion
                    else
                    {
                        return "Error";
                    }
                }
                else
                {
                    return IsBan;
                }
            }
            else
            {
                return "Error";
            }

            #endregion

            #region 公共参数
            // One array serves all four statements, so it also holds parameters that the chosen
            // statement does not name. Integer fields go through Convert.ToInt32 and throw on
            // non-numeric text. Most text fields turn an empty string into DBNull so the column
            // stores NULL. IsExact is parsed as an integer and then made a bool, so "0" gives
            // false and "1" gives true. cat_PCC needs at least three comma-separated parts:
            // "p,c,d" puts p in FProvince, c in FCity and d in FCounty, and fewer parts throw
            // IndexOutOfRangeException. FToUser gets the current user only when FromPage is
            // "customer".
            Params = new SqlParameter[]
            {
                new SqlParameter("@FType",Convert.ToInt32(jsonData["custtype"].ToString())),
                new SqlParameter("@FDeptID",Convert.ToInt32(jsonData["FDeptVal"].ToString())),
                new SqlParameter("@FCompanyID",Convert.ToInt32(jsonData["companyid"].ToString())),
                new SqlParameter("@FNumber",jsonData["number"].ToString()),
                new SqlParameter("@FName",jsonData["name"].ToString()),
                new SqlParameter("@FBillerID",FUserID),                
                new SqlParameter("@FBillerDate",DateTime.Now),
                new SqlParameter("@FModifierID",FUserID),                
                new SqlParameter("@FModifierDate",DateTime.Now),
                new SqlParameter("@FToUser",FromPage=="customer"? (object)FUserID.ToString() : System.DBNull.Value),//如果是从客户页面新增或修改客户，那么负责人默认为当前用户
                new SqlParameter("@FUsageLevel",jsonData["UsageLevel"].ToString()==""? System.DBNull.Value : (object)jsonData["UsageLevel"].ToString()),
                new SqlParameter("@FIsExact",Convert.ToBoolean(Convert.ToInt32(jsonData["IsExact"].ToString()))),
                new SqlParameter("@FRelationStatus",jsonData["Relation"].ToString()==""? System.DBNull.Value : (object)jsonData["Relation"].ToString()),                
                new SqlParameter("@FTrade",jsonData["Trade"].ToString()==""? System.DBNull.Value : (object)jsonData["Trade"].ToString()),
                new SqlParameter("@FMarketAc",jsonData["tag_ids1"].ToString()==""? System.DBNull.Value : (object)jsonData["tag_ids1"].ToString() ),
                new SqlParameter("@FHMI",jsonData["tag_HMI"].ToString()==""? System.DBNull.Value : (object)jsonData["tag_HMI"].ToString() ),
                new SqlParameter("@FPLC",jsonData["tag_PLC"].ToString()==""? System.DBNull.Value : (object)jsonData["tag_PLC"].ToString() ),
                new SqlParameter("@FVFD",jsonData["tag_VFD"].ToString()==""? System.DBNull.Value : (object)jsonData["tag_VFD"].ToString() ),
                new SqlParameter("@FForm",jsonData["tag_Form"].ToString()==""? System.DBNull.Value : (object)jsonData["tag_Form"].ToString() ),
                new SqlParameter("@FAgentBrand",jsonData["AgentBrand"].ToString()==""? System.DBNull.Value : (object)jsonData["AgentBrand"].ToString()),
                new SqlParameter("@FAgentLevel",jsonData["AgentLevel"].ToString()==""? System.DBNull.Value : (object)jsonData["AgentLevel"].ToString()),
                new SqlParameter("@FMainProducts",jsonData["MainProducts"].ToString()==""? System.DBNull.Value : (object)jsonData["MainProducts"].ToString()),
                new SqlParameter("@FNote",jsonData["node"].ToString()==""? System.DBNull.Value : (object)jsonData["node"].ToString()),                
                new SqlParameter("@FMobilePhone",jsonData["mobile"].ToString()==""? System.DBNull.Value : (object)jsonData["mobile"].ToString()),
                new SqlParameter("@FPhone",jsonData["phone"].ToString()==""? System.DBNull.Value : (object)jsonData["phone"].ToString()),
                new SqlParameter("@FFax",jsonData["fax"].ToString()==""? System.DBNull.Value : (object)jsonData["fax"].ToString()),
                new SqlParameter("@FEmail",jsonData["email"].ToString()==""? System.DBNull.Value : (object)jsonData["email"].ToString()),
                new SqlParameter("@FWebsite",jsonData["url"].ToString()==""? System.DBNull.Value : (object)jsonData["url"].ToString() ),
                new SqlParameter("@FAddress",jsonData["address"].ToString()==""? System.DBNull.Value : (object)jsonData["address"].ToString()),
                new SqlParameter("@FProvince",jsonData["cat_PCC"].ToString().Split(',')[0]),
                new SqlParameter("@FCity",jsonData["cat_PCC"].ToString().Split(',')[1]),
                new SqlParameter("@FCounty",jsonData["cat_PCC"].ToString().Split(',')[2]),
                new SqlParameter("@FToSeaID",Convert.ToInt32(jsonData["Sea"].ToString())),
                new SqlParameter("@FIsDeal",Convert.ToInt32(jsonData["IsDeal"].ToString())),
                new SqlParameter("@FLatitude",jsonData["lat"].ToString()==""? System.DBNull.Value : (object)jsonData["lat"].ToString()),
                new SqlParameter("@FLongitude",jsonData["lng"].ToString()==""? System.DBNull.Value : (object)jsonData["lng"].ToString()),
                new SqlParameter("@FMapLocation",jsonData["MapPalce"].ToString()==""? System.DBNull.Value : (object)jsonData["MapPalce"].ToString()),
            };
            // The Guid makes each key distinct, and the SQL text travels in the key together with
            // the parameters it needs.
            mydictionary.Add(new object[] { Guid.NewGuid(), Sql }, Params);
            #endregion
            // Returns whatever ExecuteSqlTranParas gives for this batch. The "Error" strings and
            // the IsBanAndPower answer above are returned instead when no statement is built.
            return sqlHelper.ExecuteSqlTranParas(mydictionary);//操作客户
        }

        /// <summary>
        /// 客户列表页面Load
        /// </summary>
        /// <param name="FKuai">左边菜单项目</param>
        /// <param name="Search">查询内容</param>
        /// <param name="FUserID">当前用户</param>
        /// <param name="Page">页码</param>
        /// <param name="Limit">条数</param>
        /// <param name="Filter">过滤器，供解决查询报错使用</param>
        /// <returns>客户内容</returns>
        public DataSet CustomerPageLoad(int FKuai, string Search, int FUserID, int Page, int Limit, string Filter)
        {
            // Page arrives 1-based and is made 0-based for the row window below. Filter is
            // overwritten with an always-true condition, so the caller's value never reaches the
            // SQL.
            Page--; Filter = " 1=1 ";
            string wheresql = " 1=1 ";

            // With no search text the condition stays 1=1. Otherwise one @Search pattern is
            // matched with LIKE against many view columns joined by OR. The chain is later wrapped
            // in parentheses so it cannot escape the AND with the menu condition.
            if (Search != null && Search.Trim() != "")
            {
                wheresql = @" 
                FNumber like @Search or FName like @Search or FBillerName like @Search or FBillerDate like @Search or FModifierName like @Search or FModifierDate like @Search or FProvinceText like @Search or FCityText like @Search 
                or FCounty like @Search or FAddress like @Search or FMobilePhone like @Search or FPhone like @Search or FFax like @Search or FEmail like @Search or FWebsite like @Search or FTypeText like @Search or FToUserName like @Search or FUsageLevelText like @Search 
                or FRelationStatusText like @Search or FTradeText like @Search or FMarketAcText like @Search or FHMIText like @Search or FPLCText like @Search or FVFDText like @Search or FFormText like @Search or FNote like @Search ";//查询内容
            }

            // Drops a #table left over on this connection, so the SELECT INTO below does not fail
            // because the table already exists.
            string sql = "if object_id('tempdb..#table') is not null Begin " + Environment.NewLine + @" 
            drop table #table " + Environment.NewLine + @" 
            End " + Environment.NewLine;

            string SqlWhere = "";
            // FKuai picks the left-menu scope. -1 covers customers the user owns or is a team
            // member of, -2 only owned ones, -3 only team ones, and -4 the time-based case below.
            // Any other value yields 1=2, so both result tables come back empty of customers.
            if (FKuai == -1)//须切换图标类型：我的客户
            {
                SqlWhere = "(FToUser=@FUserID or FID in(select FID from crm_CustomerTeam where FUserID=@FUserID))";
            }
            else if (FKuai == -2)//负责人
            {
                SqlWhere = "FToUser=@FUserID";
            }
            else if (FKuai == -3)//项目成员
            {
                SqlWhere = "FID in(select FID from crm_CustomerTeam where FUserID=@FUserID)";
            }
            else if (FKuai == -4)//客户掉海
            {
                // Owned customers qualify when FGetTime is more than 7 days ago and crm_WorkCircle
                // holds no visit record (FType=1, FVisitType=1) for them dated within the last 7
                // days.
                SqlWhere = "FToUser=@FUserID and DateDiff(dd,FGetTime,getdate())>7 \r\n                and (select COUNT(1) from crm_WorkCircle where FType=1 and FVisitType=1 \r\n                and FvisitObject=view_crm_CustomerInfo.FID and DateDiff(dd,FDateTime,getdate())<=7)<1";
            }
            else
            {
                SqlWhere = "1=2";
            }
            // Rows are numbered by FID descending into #table. Two result sets follow: the total
            // count, and the page whose num lies above Page*Limit and at most (Page+1)*Limit. For
            // page 3 with Limit 20, Page is 2 after the decrement, so rows 41 to 60 are returned,
            // re-sorted by FNumber within the page. Limit and Page are written into the text as
            // integers.
            sql = sql + @"
            select FID,FNumber,FName,FPhone,FBillerDate,FToUserName,FUsageLevelText,FRelationStatusText,FProvinceText,FBan,
            ROW_NUMBER()over(order by FID desc) num into #table  
            from view_crm_CustomerInfo 
            where " + SqlWhere + @" and ("
            + wheresql + ") and (" + Filter + ") order by FID desc " + Environment.NewLine + @"  
            select count(1) [count] from #table " + Environment.NewLine + @" 
            select top " + Limit.ToString() + @" * from #table tt where tt.num>" + (Page * Limit).ToString() + " and tt.num<=" + ((Page + 1) * Limit).ToString() + " order by FNumber ";

            // Removes the temp table once both result sets have been produced.
            sql += Environment.NewLine + "drop table #table ";
            // @Search is always supplied even when the text does not use it; a null Search
            // concatenates to "%%".
            SqlParameter[] Params =
               {  
                    new SqlParameter("@Search", "%" + Search + "%"),
                    new SqlParameter("@FUserID", FUserID),
               };

            // The DataSet holds the count table first and the page rows second.
            return sqlHelper.GetDataSet(sql, Params, CommandType.Text);
        }

        /// <summary>
        /// 查询一个客户资料
        /// </summary>
        /// <param name="CustomerID">客户ID</param>
        public DataSet QueryOneCustomer(int CustomerID)
        {
            // Reads one row from view_crm_CustomerInfo by FID. It adds the name of the FBanerID
            // user through a left join on t_User, so a missing user gives NULL. It also takes the
            // newest visit date from crm_WorkCircle as FLastFollowUpDate, which is NULL when the
            // customer has no visit.
            string sql = @"select t1.FDeptID,t1.FDeptName,t1.FCompanyID,t1.FCompanyName,t1.FID,t1.FType,t1.FCreateOrgID,t1.FNumber,t1.FName,t1.FBillerID,t1.FBillerDate,t1.FModifierID,t1.FModifierDate,t1.FProvince,
            t1.FCity,t1.FCounty,t1.FAddress,t1.FMobilePhone,t1.FPhone,t1.FFax,t1.FEmail,t1.FWebsite,t1.FToUser,t1.FUsageLevel,
            t1.FIsExact,t1.FRelationStatus,t1.FTrade,t1.FMarketAc,t1.FHMI,t1.FPLC,t1.FVFD,t1.FForm,t1.FAgentBrand,t1.FMainProducts,
            t1.FAgentLevel,t1.FNote,t1.FLongitude,t1.FLatitude,t1.FToSeaID,t1.FIsDeal,t1.FToUserName,
            t1.FUsageLevelText,t1.FRelationStatusText,t1.FTradeText,t1.FProvinceText,t1.FCityText,t1.FCountyText,t1.FToSeaName,t1.FBan,
            t1.FMarketAcText,t1.FHMIText,t1.FPLCText,t1.FVFDText,t1.FFormText,t1.FAgentBrandText,t1.FMainProductsText,t1.FAgentLevelText, 
            t1.FLatitude,t1.FLongitude,t1.FMapLocation ,t1.FBillerName,t1.FModifierName,t2.FName FBanerName,t1.FBanDate,t1.FReturn,t1.FGetTime,
            (select top 1 FDateTime from crm_WorkCircle where FType=1 and FVisitType=1 and FvisitObject=" + CustomerID.ToString() + @" order by FDateTime desc) as FLastFollowUpDate
            from view_crm_CustomerInfo t1
            left join t_User t2 on t1.FBanerID=t2.FID
            where t1.FID= " + CustomerID.ToString();

            // No parameters are passed because the only input is the integer id, already in the
            // text; an unknown id gives an empty table.
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }

        /// <summary>
        /// 查询字段名称
        /// </summary>
        /// <param name="Condition">条件</param>
        /// <returns>一个条件的资料</returns>
        public DataSet QueryAssistName(string[] Condition)
        {
            string sql = "";
            // Appends one SELECT per element, so the DataSet gets one FID/FName table per
            // condition, in the same order. Each element is placed directly after t1.FKey and must
            // complete that predicate itself. An empty array leaves sql empty.
            for (int i = 0; i < Condition.Length; i++)
            {
                sql = sql + @"
select tt.FID,tt.FName from t_SubMessage tt
inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
where t1.FBillID=23 and t1.FKey" + Condition[i] + @"
order by tt.FNumber 
" + Environment.NewLine;
            }
            // Rows within each table are ordered by the FNumber of t_SubMessage.
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }

        /// <summary>
        /// 查询没有负责人的联系人
        /// </summary>
        /// <param name="Search">查询条件</param>
        /// <param name="Page">页码</param>
        /// <param name="Limit">条数</param>
        /// <param name="Filter">过滤器</param>
        public DataSet QueryNoOwnerContact(string Search, int Page, int Limit, string Filter)
        {
            // Paging and filter handling match CustomerPageLoad: Page becomes 0-based and Filter
            // is reset to 1=1.
            Page--; Filter = " 1=1 ";
            string wheresql = " 1=1 ";

            if (Search != null && Search.Trim() != "")
            {
                // Search covers contact columns plus the names from the joined customer (t2) and
                // the users t3 to t5, already grouped in parentheses.
                wheresql = @" (t1.FName like @Search or t1.FDeptName like @Search or t1.FPost like @Search or t1.FNote like @Search or t1.FMobilePhone like @Search or t1.FPhone like @Search 
or t1.FEmail like @Search or t1.FAddress like @Search or t1.FPostalCode like @Search or t1.FBillerDate like @Search or t1.FModifierDate like @Search or t2.FName like @Search or t2.FNumber like @Search or
t3.FName like @Search or t4.FName like @Search or t5.FName like @Search) ";//查询内容
            }

            string sql = "if object_id('tempdb..#table') is not null Begin " + Environment.NewLine + @" 
                    drop table #table " + Environment.NewLine + @" 
                    End " + Environment.NewLine;

            // Selects contacts whose FID is NULL or empty, so they are not linked to any customer
            // row, and numbers them by FEntryID descending. The sex text comes from a subquery on
            // t_Sex. The customer and biller names come from left joins, so missing links give
            // NULL.
            sql = sql + "select t1.FEntryID,t1.FID,t1.FName,t1.FPost,t1.FPhone,t1.FBan,t1.FMobilePhone,t1.FEmail,t1.FBillerDate,(select FName from t_Sex where FID=t1.FSex) FSexText,t2.FName CustomerName,t3.FName FBillerName,\r\n" +
                "ROW_NUMBER()over(order by t1.FEntryID desc) num into #table from crm_CustContact t1 left join crm_Customer t2 on t2.FID=t1.FID left join t_User t3 on t3.FID=t1.FBillerID left join t_User t4 on t4.FID=t1.FToUser \r\n" +
                "left join t_User t5 on t5.FID=t1.FModifierID where " + wheresql + " and " + Filter + " and (t1.FID is null or t1.FID='') order by t1.FEntryID desc " + Environment.NewLine;


            // Returns the count and then up to Limit rows with num above Page*Limit. There is no
            // upper num bound here, only the TOP.
            sql = sql + @"  select count(1) [count] from #table " + Environment.NewLine + @" 

select top " + Limit.ToString() + @" * from #table tt where tt.num>" + (Page * Limit).ToString();

            sql += "drop table #table ";
            // Only @Search appears in this statement.
            SqlParameter[] Params =
               {  
                    new SqlParameter("@Search", "%" + Search + "%"),
               };

            // The DataSet holds the count table and then the page of unlinked contacts.
            return sqlHelper.GetDataSet(sql, Params, CommandType.Text);
        }

        /// <summary>
        /// 查询联系人列表
        /// </summary>
        /// <param name="FKuai">左边菜单项目</param>
        /// <param name="Search">查询内容</param>
        /// <param name="Page">页码</param>
        /// <param name="Limit">条数</param>
        /// <param name="Filter">过滤器，供解决查询报错使用</param>
        /// <returns>联系人列表</returns>
        public DataSet QueryContactList(int FKuai, string Search, int Page, int Limit, string Filter,int CustomerID,int FUserID)
        {
            // Page and Filter are handled as in CustomerPageLoad.
            Page--; Filter = " 1=1 ";
            string wheresql = " 1=1 ";

            if (Search != null && Search.Trim() != "")
            {
                wheresql = @" (t1.FName like @Search or t1.FDeptName like @Search or t1.FPost like @Search or t1.FNote like @Search or t1.FMobilePhone like @Search or t1.FPhone like @Search 
                or t1.FEmail like @Search or t1.FAddress like @Search or t1.FPostalCode like @Search or t1.FBillerDate like @Search or t1.FModifierDate like @Search or t2.FName like @Search or t2.FNumber like @Search or
                t3.FName like @Search or t4.FName like @Search or t5.FName like @Search) ";//查询内容
            }
            // With a CustomerID, the rows are narrowed to that customer's contacts and no
            // visibility rule is added. Without one, a contact is visible when the user is the
            // t_User row numbered administrator, owns the contact, the contact has no owner, the
            // user is on the contact's team, or the user owns or is on the team of the linked
            // customer.
            if (CustomerID != 0)
            {
                wheresql += " and t1.FID=@CustomerID ";
            }
            else
            {
                wheresql = " (@FUserID=(select FID from t_User where FNumber='administrator') or t1.FToUser=@FUserID or t1.FToUser='' or t1.FToUser is null or   \r\n                t1.FEntryID in(select FID from crm_CustContactTeam where FUserID=@FUserID) or t2.FToUser=@FUserID or t2.FID in(select FID from crm_CustomerTeam where FUserID=@FUserID)) and " + wheresql;
            }

            string SqlWhere = "";
            // The menu scope works as for customers: -1 owned or team contacts, -2 owned ones, -3
            // team ones, and any other value 1=2 for no rows. It applies in both branches above,
            // so it also narrows a query for one customer.
            if (FKuai == -1)//须切换图标类型：我的联系人
            {
                SqlWhere = " (t1.FToUser=@FUserID or t1.FEntryID in(select FID from crm_CustContactTeam where FUserID=@FUserID))";
            }
            else if (FKuai == -2)//负责人
            {
                SqlWhere = " t1.FToUser=@FUserID";
            }
            else if (FKuai == -3)//项目成员
            {
                SqlWhere = " t1.FEntryID in(select FID from crm_CustContactTeam where FUserID=@FUserID)";
            }
            else
            {
                SqlWhere = " 1=2";
            }

            string sql = "if object_id('tempdb..#table') is not null Begin " + Environment.NewLine + @" 
            drop table #table " + Environment.NewLine + @" 
            End " + Environment.NewLine;

            // Uses the same columns, joins and numbering as QueryNoOwnerContact, but filters by
            // the menu scope and by the customer or visibility condition instead of the
            // unlinked-contact test.
            sql = sql + "select t1.FEntryID,t1.FID,t1.FName,t1.FPost,t1.FPhone,t1.FBan,t1.FMobilePhone,t1.FEmail,t1.FBillerDate,(select FName from t_Sex where FID=t1.FSex) FSexText,t2.FName CustomerName,t3.FName FBillerName,\r\n" +
                "ROW_NUMBER()over(order by t1.FEntryID desc) num into #table from crm_CustContact t1 \r\n" +
                "left join crm_Customer t2 on t2.FID=t1.FID left join t_User t3 on t3.FID=t1.FBillerID left join t_User t4 on t4.FID=t1.FToUser \r\n" +
                "left join t_User t5 on t5.FID=t1.FModifierID \r\n" +
                "where " + SqlWhere + Environment.NewLine + @"
            and " + wheresql + " and " + Filter + " order by t1.FEntryID desc " + Environment.NewLine;

            // Paging works as in QueryNoOwnerContact: the count table first, then TOP Limit rows
            // with num above Page*Limit.
            sql = sql + @"  select count(1) [count] from #table " + Environment.NewLine + @" 

            select top " + Limit.ToString() + @" * from #table tt where tt.num>" + (Page * Limit).ToString();

            sql += "drop table #table ";
            // @CustomerID and @FUserID are always sent, whichever branch built the condition text.
            SqlParameter[] Params =
               {  
                    new SqlParameter("@Search", "%" + Search + "%"),
                    new SqlParameter("@CustomerID",CustomerID),
                     new SqlParameter("@FUserID",FUserID)
               };

            // The DataSet holds the count table first and the contact rows second.
            return sqlHelper.GetDataSet(sql, Params, CommandType.Text);
        }

        /// <summary>
        /// 查询联系人资料
        /// </summary>
        /// <param name="FEntryID">联系人子表ID</param>
        public DataSet QueryOneContact(int FEntryID)
        {
            // Returns one contact by FEntryID with all its columns plus display names. Province,
            // city and county come from t_Area by FCodeID, the customer name and number from the
            // linked customer, and the owner, biller, modifier and FBanerID names from t_User,
            // along with the sex name. Every join is a left join, so a missing reference gives a
            // NULL name rather than dropping the row.
            string sql = @"
select t1.*,
t9.FName FSexText,
t5.FName CustomerName,
t5.FNumber CustomerNumber,
t2.FName FProvinceText,
t3.FName FCityText,
t4.FName FCountyText,
t6.FName FToUserName,
t7.FName FBillerName,
t8.FName FModifierName,
t10.FName FBanerName
from crm_CustContact t1 
left join t_Area t2 on t1.FProvince=t2.FCodeID
left join t_Area t3 on t1.FCity=t3.FCodeID
left join t_Area t4 on t1.FCounty=t4.FCodeID
left join crm_Customer t5 on t5.FID=t1.FID
left join t_User t6 on t6.FID=t1.FToUser
left join t_User t7 on t7.FID=t1.FBillerID
left join t_User t8 on t8.FID=t1.FModifierID
left join t_Sex t9 on t1.FSex=t9.FID 
left join t_User t10 on t1.FBanerID=t10.FID
where t1.FEntryID= " + FEntryID.ToString();

            // FEntryID is written into the text as an integer; an unknown id gives an empty table.
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }

    }
}
