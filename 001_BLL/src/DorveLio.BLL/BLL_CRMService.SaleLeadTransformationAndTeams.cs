/*
 * Sales-lead and customer operations for the CRM business layer, each building T-SQL text and
 * running it through the shared sqlHelper. Reassigning leads and converting a lead into a customer
 * are the write paths; both first call IsBanAndPower and report a denied or failed call as a
 * returned string rather than throwing. Lead reassignment depends on TestIsInt accepting the ID
 * list before that list is spliced into IN(...) clauses. The remaining methods are reads returning
 * DataSets: sea name lists and team member lists in which the record's owner is added as a
 * synthetic row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using DorveLio.Common;
using DorveLio.Module;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace DorveLio.BLL
{
    public partial class BLL_CRMService
    {
        /// <summary>
        /// 替换线索+ 加入线索团队
        /// </summary>
        /// <param name="LeadID">线索ID</param>
        /// <param name="ActionUser">操作者</param>
        /// <param name="FToUserID">分配给</param>
        /// <param name="IsSaveTeam">是否加入团队</param>
        /// <param name="JudgeJurisdiction">分配给 是否进行权限判断</param>
        /// <returns></returns>
        public string ReplacSaleLeadToUser(string LeadID, int ActionUser, int FToUserID, string IsSaveTeam, bool JudgeJurisdiction)
        {
            // Full-width commas are turned into ASCII ones, so "3，7" becomes "3,7" for both the
            // permission call and the IN(...) lists; a null list stays null and TestIsInt later
            // returns false for it.
            LeadID = LeadID?.Replace('，', ',');
            // Only the exact string "OK" lets the reassignment go ahead; any other result returns
            // the fixed no-permission text, not the text of the check itself.
            if (IsBanAndPower("crm_SaleLead", "crm_SaleLeadTeam", ActionUser, LeadID) == "OK")//判断操作者有无功能被“禁用”或无权限
            {
                // The list is embedded directly into several IN(...) clauses below, so it must be
                // one integer or a comma list of integers; anything else returns the failure text
                // before any SQL runs.
                if (!TestIsInt(LeadID))
                    return "操作失败";

                string SaveTeam = "";

                // Only the literal, case-sensitive "true" adds the acting user to each lead's
                // team; the batch is appended to the success branch, after the ownership update.
                if (IsSaveTeam == "true")
                {
                    if (LeadID.IndexOf(',') != -1)
                    {
                        string[] ID = LeadID.Split(',');
                        for (int i = 0; i < ID.Length; i++)
                        {
                            // Each insert is guarded by a count, so the actor gets an FPower 0 row
                            // only where that lead has no row for them yet, and repeated calls add
                            // no duplicates.
                            SaveTeam += @"  
                            if((select COUNT(1) from crm_SaleLeadTeam where FID=" + ID[i] + @" and FUserID=@ActionUser )<1)    
                                insert into crm_SaleLeadTeam(FID,FUserID,FPower) values(" + ID[i] + @",@ActionUser,0)  " + Environment.NewLine;
                        }
                    }
                    else
                    {
                        // Single-ID form of the same guarded insert.
                        SaveTeam = @"   
                        if((select COUNT(1) from crm_SaleLeadTeam where FID=" + LeadID + @" and FUserID=@ActionUser )<1)    
                            insert into crm_SaleLeadTeam(FID,FUserID,FPower) values(" + LeadID + @",@ActionUser,0)  " + Environment.NewLine;
                    }


                }

                // #table holds one row per selected lead, with its sea name, the sea limit, the
                // target user's current lead count in that sea, and how many selected leads sit in
                // that sea. An FMax of 0 becomes NULL, so the comparison is unknown and that sea
                // never counts as exceeded. Example: limit 10, target already holds 8, three
                // selected leads in that sea: 10 < 8+3, so the limit error is returned. Otherwise,
                // if any lead was modified less than five seconds ago, 'TimeLack' is returned;
                // only then does the move run.
                string Query = @"
                declare @TimeLack int,@ExceedNumber int;
                if object_id('tempdb..#table') is not null Begin 
                drop table #table 
                End 
                select t1.FModifierDate,(select FName from crm_SaleLeadSea where FID=t1.FToSeaID) FToSeaName,(select nullif(FMax,0) from crm_SaleLeadSea where FID=t1.FToSeaID) FLeadQty,FToUser,FName,  
                (select COUNT(1) from crm_SaleLead where FToSeaID=t1.FToSeaID and FToUser=@FUserID) ReceiptNumber,                --某线索池下由该用户负责的客户数量  
                (select COUNT(1) from crm_SaleLead where FToSeaID=t1.FToSeaID and FID in(" + LeadID + @")) SaleLeadNumber     --该用户在某线索池已负责多少客户  
                into #table from crm_SaleLead t1 where FID in(" + LeadID + @")  

                select @TimeLack = COUNT(1) from #table where DATEADD(SECOND,5,FModifierDate)>GETDATE()
                select @ExceedNumber = COUNT(1) from #table where FLeadQty<ReceiptNumber+SaleLeadNumber

                if @ExceedNumber>0 
                    select distinct '所选用户负责客户数量超过公海池限制' ErrorType,FToSeaName from #table where FLeadQty<ReceiptNumber+SaleLeadNumber --被操作者名下客户数量超过公海池规定

                else if @TimeLack>0 
                    select distinct 'TimeLack' ErrorType from #table  --时间不足

                else 
                begin   
                    delete from crm_SaleLeadTeam where FID in(" + LeadID + @") and FUserID=@FUserID 
                    update crm_SaleLead set FToUser=@FUserID,FGetTime=getdate(),FModifierDate = GETDATE(),FModifierID=@ActionUser where FID in(" + LeadID + @") and FToUser=@ActionUser    
                    " + SaveTeam + @"   
     
                    select COUNT(1) num from crm_SaleLead where FID in(" + LeadID + @") and FToUser=@FUserID   
                end
                    drop table #table ";
                // @FUserID is the new owner and @ActionUser the actor. The move deletes the new
                // owner's team rows for these leads and updates only leads currently owned by the
                // actor, so leads held by others are left unchanged.
                SqlParameter[] sqlparams = new SqlParameter[]{
                            new SqlParameter("@FUserID", FToUserID),
                            new SqlParameter("@ActionUser", ActionUser),
                };

                // Each branch of the batch yields exactly one result set, so the first cell is
                // either an error text (the limit message or 'TimeLack') or the count of selected
                // leads now owned by the target.
                string num = sqlHelper.GetDataSet(Query, sqlparams, CommandType.Text).Tables[0].Rows[0][0].ToString();

                try
                {
                    // A numeric cell means the move branch ran: one or more leads moved gives the
                    // success text, and zero gives the failure text, for example when the IDs do
                    // not exist or the actor owns none of them. For an error text, ToInt32 throws
                    // and that text is returned as it is.
                    return System.Convert.ToInt32(num) > 0 ? "操作成功" : "操作失败";
                }
                catch (Exception)
                { return num; }

            }
            else
                return "您无相关权限";

        }

        /// <summary>
        /// Lists the lead seas as FID/FName; DISTINCT only merges rows whose ID and name are both
        /// equal.
        /// </summary>
        public DataSet QuerySaleLeadSeaLeadName()
        {
            string Query = "select distinct FID,FName from crm_SaleLeadSea";

            return sqlHelper.GetDataSet(Query, null, CommandType.Text);
        }

        /// <summary>
        /// Returns true when the text is one Int32 or a comma list of them, with full-width commas
        /// allowed; Convert.ToInt32 is called only for its exception. An empty string, an empty
        /// part as in "1,,2", a non-number or a value beyond Int32 range throws and gives false. A
        /// null argument also gives false, because IndexOf throws inside the try. Leading signs and
        /// surrounding spaces pass, because Convert.ToInt32 accepts them.
        /// </summary>
        public bool TestIsInt(string IntStr)
        {
            try
            {
                if (IntStr.IndexOf('，') != -1)
                    IntStr = IntStr.Replace('，', ',');
                if (IntStr.IndexOf(',') != -1)
                {
                    string[] arrStr = IntStr.Split(',');
                    foreach (string str in arrStr)
                    {
                        Convert.ToInt32(str);
                    }

                }
                else
                    Convert.ToInt32(IntStr);
                // Reached only after every part has parsed.
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Chooses the sea table by an exact, case-sensitive type name and aliases its columns as
        /// id/name. Any other value, including null, returns a DataSet with no tables, so Tables[0]
        /// does not exist for it.
        /// </summary>
        public DataSet GetTransferSeaInfo(string Type)
        {
            string Query = string.Empty;
            switch (Type)
            {
                case "salelead":
                    Query = "select FID id,FName [name] from crm_SaleLeadSea ";
                    break;
                case "customer":
                    Query = "select FID id,FName [name] from crm_CustomerSea ";
                    break;
                default:
                    return new DataSet();
            }
            return sqlHelper.GetDataSet(Query, null, CommandType.Text);

        }

        #region 转化为客户
        /// <summary>
        /// 转化为客户
        /// </summary>
        /// <param name="Sale">销售线索ID</param>
        /// <returns></returns>
        public object TransformationSaleLead(string Data, int FUserID, int Sale)
        {
            // Permission is checked against the lead being converted; any result other than "OK"
            // is returned unchanged at the end.
            string BanAndPower = IsBanAndPower("crm_SaleLead", "crm_SaleLeadTeam", FUserID, Sale.ToString());
            if (BanAndPower == "OK")//判断操作者有无功能被“禁用”或无权限
            {

                // The cast requires Data to be a JSON object. Every key read below must be
                // present, because a missing key yields null and calling ToString() on it throws.
                JObject obj = (JObject)JsonConvert.DeserializeObject(Data);

                //下层出现统一有两层数据的情况 用字典  省去重复写{+ {；}}

                Dictionary<object[], SqlParameter[]> DictSqlParams = new Dictionary<object[], SqlParameter[]>();

                string ItemQuery = "",
                       Query = "";
                // The t_Item row is written first; SELECT SCOPE_IDENTITY() returns the identity
                // generated by that insert in the same scope. FBillID is a constant in the SQL
                // text.
                ItemQuery = "insert into t_Item(FCreateOrgID,FUseOrgID,FNumber,FName,FBillID)" +
                      "values(@FCreateOrgID,@FUseOrgID,@FNumber,@FName,16)" + "SELECT SCOPE_IDENTITY()";
                // custtype selects the column set. Type 1 stores agent level, main products and
                // agent brand; type 2 stores exactness, relation status and the market/HMI/PLC/VFD
                // tag columns. FGetStatus is the constant 1, and FID is the {0} composite-format
                // slot, which is not a parameter and is left unformatted here.
                if (Convert.ToInt32(obj["custtype"].ToString())==1)
                {
                    Query = @" insert into crm_Customer(FGetStatus,FID,FType,FCreateOrgID,FUseOrgID,FNumber,FName,FBillerID,FBillerDate,FToUser,FUsageLevel,FTrade,FForm,FNote,FMobilePhone,FPhone,FFax,FEmail,FWebsite,FAddress,FProvince,FCity,FCounty,FToSeaID,FIsDeal,FLatitude,FLongitude,FMapLocation,FAgentLevel,FMainProducts,FAgentBrand,FSaleLead) 
                    values(1,{0},@FType,@FCreateOrgID,@FUseOrgID,@FNumber,@FName,@FBillerID,@FBillerDate,@FToUser,@FUsageLevel,@FTrade,@FForm,@FNote,@FMobilePhone,@FPhone,@FFax,@FEmail,@FWebsite,@FAddress,@FProvince,@FCity,@FCounty,@FToSeaID,@FIsDeal,@FLatitude,@FLongitude,@FMapLocation,@FAgentLevel,@FMainProducts,@FAgentBrand,@FSaleLead)";
                }
                else if (Convert.ToInt32(obj["custtype"].ToString())==2)
                {
                    Query = @" insert into crm_Customer(FGetStatus,FID,FType,FCreateOrgID,FUseOrgID,FNumber,FName,FBillerID,FBillerDate,FToUser,FUsageLevel,FIsExact,FRelationStatus,FTrade,FMarketAc,FHMI,FPLC,FVFD,FForm,FNote,FMobilePhone,FPhone,FFax,FEmail,FWebsite,FAddress,FProvince,FCity,FCounty,FToSeaID,FIsDeal,FLatitude,FLongitude,FMapLocation,FSaleLead) 
                    values(1,{0},@FType,@FCreateOrgID,@FUseOrgID,@FNumber,@FName,@FBillerID,@FBillerDate,@FToUser,@FUsageLevel,@FIsExact,@FRelationStatus,@FTrade,@FMarketAc,@FHMI,@FPLC,@FVFD,@FForm,@FNote,@FMobilePhone,@FPhone,@FFax,@FEmail,@FWebsite,@FAddress,@FProvince,@FCity,@FCounty,@FToSeaID,@FIsDeal,@FLatitude,@FLongitude,@FMapLocation,@FSaleLead)";
                }
                else 
                {
                    // Any other numeric custtype, such as 0 or 3, returns "Error" before anything
                    // is written; a non-numeric value throws instead.
                    return "Error";
                }

                // The item takes its number and name from the same JSON fields as the customer,
                // and both of its org columns come from OrgGroup.
                SqlParameter[] Itemparams = new SqlParameter[]{
                    new SqlParameter("@FCreateOrgID",Convert.ToInt32(obj["OrgGroup"].ToString())),
                    new SqlParameter("@FUseOrgID",Convert.ToInt32(obj["OrgGroup"].ToString())),
                    new SqlParameter("@FNumber",obj["number"].ToString()),
                    new SqlParameter("@FName",obj["name"].ToString()),
                };
                // One array serves both customer types, so it holds the union of their fields, and
                // every one of those keys is read from the JSON whatever the type. Empty strings
                // become DBNull. IsExact is parsed as an integer and any nonzero value maps to
                // true ("0" gives false, "2" gives true). cat_PCC must contain at least three
                // comma parts: "A,B,C" gives province A, city B and county C, and fewer parts
                // throw. The converting user becomes both owner and biller.
                SqlParameter[] sqlparams = new SqlParameter[]{
                        new SqlParameter("@FType",Convert.ToInt32(obj["custtype"].ToString())),
                        new SqlParameter("@FCreateOrgID",Convert.ToInt32(obj["OrgGroup"].ToString())),
                        new SqlParameter("@FUseOrgID",Convert.ToInt32(obj["OrgGroup"].ToString())),
                        new SqlParameter("@FNumber",obj["number"].ToString()),
                        new SqlParameter("@FName",obj["name"].ToString()),
                        new SqlParameter("@FBillerID",FUserID),
                        new SqlParameter("@FBillerDate",DateTime.Now),
                        new SqlParameter("@FToUser",FUserID),
                        new SqlParameter("@FUsageLevel",obj["UsageLevel"].ToString()==""?(object)DBNull.Value:(object)obj["UsageLevel"].ToString()),
                        new SqlParameter("@FIsExact",Convert.ToBoolean(Convert.ToInt32(obj["IsExact"].ToString()))),
                        new SqlParameter("@FRelationStatus",obj["Relation"].ToString()==""?(object)DBNull.Value:(object)obj["Relation"].ToString()),
                        new SqlParameter("@FTrade",obj["Trade"].ToString()==""?(object)DBNull.Value:(object)obj["Trade"].ToString()),
                        new SqlParameter("@FMarketAc",obj["tag_ids1"].ToString()==""?(object)DBNull.Value:(object)obj["tag_ids1"].ToString()),
                        new SqlParameter("@FHMI",obj["tag_HMI"].ToString()==""?(object)DBNull.Value:(object)obj["tag_HMI"].ToString()),
                        new SqlParameter("@FPLC",obj["tag_PLC"].ToString()==""?(object)DBNull.Value:(object)obj["tag_PLC"].ToString()),
                        new SqlParameter("@FVFD",obj["tag_VFD"].ToString()==""?(object)DBNull.Value:(object)obj["tag_VFD"].ToString()),
                        new SqlParameter("@FForm",obj["tag_Form"].ToString()==""?(object)DBNull.Value:(object)obj["tag_Form"].ToString()),
                        new SqlParameter("@FAgentBrand",obj["AgentBrand"].ToString()==""?(object)DBNull.Value:(object)obj["AgentBrand"].ToString()),
                        new SqlParameter("@FAgentLevel",obj["AgentLevel"].ToString()==""?(object)DBNull.Value:(object)obj["AgentLevel"].ToString()),
                        new SqlParameter("@FMainProducts",obj["MainProducts"].ToString()==""?(object)DBNull.Value:(object)obj["MainProducts"].ToString()),
                        new SqlParameter("@FNote",obj["node"].ToString()==""?(object)DBNull.Value:(object)obj["node"].ToString()),
                        new SqlParameter("@FMobilePhone",obj["mobile"].ToString()==""?(object)DBNull.Value:(object)obj["mobile"].ToString()),
                        new SqlParameter("@FPhone",obj["phone"].ToString()==""?(object)DBNull.Value:(object)obj["phone"].ToString()),
                        new SqlParameter("@FFax",obj["fax"].ToString()==""?(object)DBNull.Value:(object)obj["fax"].ToString()),
                        new SqlParameter("@FEmail",obj["email"].ToString()==""?(object)DBNull.Value:(object)obj["email"].ToString()),
                        new SqlParameter("@FWebsite",obj["url"].ToString()==""?(object)DBNull.Value:(object)obj["url"].ToString()),
                        new SqlParameter("@FAddress",obj["address"].ToString()==""?(object)DBNull.Value:(object)obj["address"].ToString()),
                        new SqlParameter("@FProvince",obj["cat_PCC"].ToString().Split(',')[0]),
                        new SqlParameter("@FCity",obj["cat_PCC"].ToString().Split(',')[1]),
                        new SqlParameter("@FCounty",obj["cat_PCC"].ToString().Split(',')[2]),
                        new SqlParameter("@FToSeaID",Convert.ToInt32(obj["Sea"].ToString())),//客户池
                        new SqlParameter("@FIsDeal",Convert.ToInt32(obj["IsDeal"].ToString())),//是否成交
                        new SqlParameter("@FLatitude",obj["lat"].ToString()==""?(object)DBNull.Value:(object)obj["lat"].ToString()),
                        new SqlParameter("@FLongitude",obj["lng"].ToString()==""?(object)DBNull.Value:(object)obj["lng"].ToString()),
                        new SqlParameter("@FMapLocation",obj["MapPalce"].ToString()==""?(object)DBNull.Value:(object)obj["MapPalce"].ToString()),
                        new SqlParameter("@FSaleLead",Sale)
                    };
                // Each key is a new array holding a fresh Guid and the template, so Add never
                // meets a duplicate key. The current Query string is captured here, so reassigning
                // Query for the contact leaves this entry unchanged.
                DictSqlParams.Add(new object[] { Guid.NewGuid(), Query }, sqlparams);


                //联系人插入开始  
                Query = @"insert into crm_CustContact(FID,FName,FSex,FDeptName,FPost,FNote,FMobilePhone,FPhone,FEmail,FProvince,FCity,FCounty,FAddress,FPostalCode,FToUser,FBillerID,FBillerDate) 
                values({0},@FName,@FSex,@FDeptName,@FPost,@FNote,@FMobilePhone,@FPhone,@FEmail,@FProvince,@FCity,@FCounty,@FAddress,@FPostalCode,@FToUser,@FBillerID,@FBillerDate) ";

                // The contact is also owned and billed by the converting user. Its region is
                // optional: an empty contact_cat_PCC sets all three region columns to DBNull, but
                // a non-empty value still needs three comma parts.
                sqlparams = new SqlParameter[]{
                        new SqlParameter("@FName",obj["contact_name"].ToString()==""?(object)DBNull.Value:(object)obj["contact_name"].ToString()),
                        new SqlParameter("@FSex",obj["contact_sex"].ToString()==""?(object)DBNull.Value:(object)obj["contact_sex"].ToString()),
                        new SqlParameter("@FDeptName",obj["contact_dept"].ToString()==""?(object)DBNull.Value:(object)obj["contact_dept"].ToString()),
                        new SqlParameter("@FPost",obj["contact_post"].ToString()==""?(object)DBNull.Value:(object)obj["contact_post"].ToString()),
                        new SqlParameter("@FNote",obj["contact_node"].ToString()==""?(object)DBNull.Value:(object)obj["contact_node"].ToString()),
                        new SqlParameter("@FMobilePhone",obj["contact_mobile"].ToString()==""?(object)DBNull.Value:(object)obj["contact_mobile"].ToString()),
                        new SqlParameter("@FPhone",obj["contact_phone"].ToString()==""?(object)DBNull.Value:(object)obj["contact_phone"].ToString()),
                        new SqlParameter("@FEmail",obj["contact_email"].ToString()==""?(object)DBNull.Value:(object)obj["contact_email"].ToString()),
                        new SqlParameter("@FProvince",(obj["contact_cat_PCC"].ToString()!="" && obj["contact_cat_PCC"].ToString()!=null ?obj["contact_cat_PCC"].ToString().Split(',')[0]:(object)DBNull.Value)),
                        new SqlParameter("@FCity",(obj["contact_cat_PCC"].ToString()!="" && obj["contact_cat_PCC"].ToString()!=null ?obj["contact_cat_PCC"].ToString().Split(',')[1]:(object)DBNull.Value)),
                        new SqlParameter("@FCounty",(obj["contact_cat_PCC"].ToString()!="" && obj["contact_cat_PCC"].ToString()!=null ?obj["contact_cat_PCC"].ToString().Split(',')[2]:(object)DBNull.Value)),
                        new SqlParameter("@FAddress",obj["contact_address"].ToString()==""?(object)DBNull.Value:(object)obj["contact_address"].ToString()),
                        new SqlParameter("@FPostalCode",obj["contact_Postal"].ToString()==""?(object)DBNull.Value:(object)obj["contact_Postal"].ToString()),              
                        new SqlParameter("@FToUser",FUserID),
                        new SqlParameter("@FBillerID",FUserID),
                        new SqlParameter("@FBillerDate",DateTime.Now)
                    };


                DictSqlParams.Add(new object[] { Guid.NewGuid(), Query }, sqlparams);

                // The item insert with its parameters and both templated inserts are passed in one
                // call, and whatever ActionSaveData returns is returned unchanged.
                return sqlHelper.ActionSaveData(ItemQuery, Itemparams, DictSqlParams);

            }
            else
            {
                return BanAndPower;
            }
           

        }
        #endregion

        #region     查询客户 线索 联系人团队信息
        /// <summary>
        /// Returns two tables: Tables[0] is the row count and Tables[1] the members. Regular
        /// members come from team rows whose FUserID is not 0, with '未设定' as the role name when no
        /// role matches. The customer's owner (FToUser) is then added with FUserID 0, FPower 999
        /// and role '管理员', taking plant area and division from the team row stored under FUserID 0.
        /// The WHERE on t2 makes the owner row appear only when the owner matches a t_User row, and
        /// the count includes that row.
        /// </summary>
        public DataSet QueryCustomerTeam(int CustomerID)
        {
            // The leading guard drops any #table left in the same session, so the SELECT INTO that
            // follows does not fail on an existing name.
            string Query = @"
            if object_id('tempdb..#table') is not null Begin 
            drop table #table 
            End 
                select t1.FUserID,t2.FName,t1.FPower,isnull(t3.FName,'未设定') FRoleName,FPlantArea,FDivision,t1.FBan into #table 
				from crm_CustomerTeam t1 
				left join t_User t2 on t1.FUserID=t2.FID 
				left join crm_TeamRole t3 on t1.FTeamRole=t3.FID
				where t1.FID=@CustomerID and t1.FUserID<>0

                insert into #table(FUserID,FName,FPower,FRoleName,FPlantArea,FDivision,FBan) 
				select 0,t1.FName,999,'管理员',t3.FPlantArea,t3.FDivision,0 from t_User t1
				left join crm_Customer t2 on t2.FToUser=t1.FID
				left join crm_CustomerTeam t3 on t3.FID=t2.FID and t3.FUserID=0
				where t2.FID=@CustomerID
    
                select count(1) from #table
                select * from #table
            drop table #table 
            ";
            SqlParameter[] sqlparams = new SqlParameter[] {
                new SqlParameter("@CustomerID",CustomerID)
            };
            return sqlHelper.GetDataSet(Query, sqlparams, CommandType.Text);

        }
        /// <summary>
        /// Same shape as QueryCustomerTeam, over crm_SaleLeadTeam and the lead's FToUser: Tables[0]
        /// is the count including the owner row, and Tables[1] holds the rows, with the owner as
        /// FUserID 0 and FPower 999.
        /// </summary>
        public DataSet QuerySaleLeadTeam(int Sale)
        {
            string Query = @"
            if object_id('tempdb..#table') is not null Begin 
            drop table #table 
            End 
                select t1.FUserID,t2.FName,t1.FPower,isnull(t3.FName,'未设定') FRoleName,FPlantArea,FDivision,t1.FBan into #table 
				from crm_SaleLeadTeam t1 
				left join t_User t2 on t1.FUserID=t2.FID 
				left join crm_TeamRole t3 on t1.FTeamRole=t3.FID
				where t1.FID=@Sale and t1.FUserID<>0

                insert into #table(FUserID,FName,FPower,FRoleName,FPlantArea,FDivision,FBan) 
				select 0,t1.FName,999,'管理员',t3.FPlantArea,t3.FDivision,0 from t_User t1
				left join crm_SaleLead t2 on t2.FToUser=t1.FID
				left join crm_SaleLeadTeam t3 on t3.FID=t2.FID and t3.FUserID=0
				where t2.FID=@Sale

                select count(1) from #table
                select * from #table
            drop table #table 
            ";
            SqlParameter[] sqlparams = new SqlParameter[] {
                new SqlParameter("@Sale",Sale)
            };
            return sqlHelper.GetDataSet(Query, sqlparams, CommandType.Text);

        }
        /// <summary>
        /// Member rows match crm_CustContactTeam.FID against the given entry ID, while the owner
        /// row finds the contact by FEntryID and uses its FToUser. The result has the same two
        /// tables as the other team queries.
        /// </summary>
        public DataSet QueryContactTeam(int EntryID)
        {
            string Query = @"
            if object_id('tempdb..#table') is not null Begin 
            drop table #table 
            End 
                select t1.FUserID,t2.FName,t1.FPower,isnull(t3.FName,'未设定') FRoleName,FPlantArea,FDivision,t1.FBan into #table 
				from crm_CustContactTeam t1 
				left join t_User t2 on t1.FUserID=t2.FID 
				left join crm_TeamRole t3 on t1.FTeamRole=t3.FID
				where t1.FID=@EntryID and t1.FUserID<>0

                insert into #table(FUserID,FName,FPower,FRoleName,FPlantArea,FDivision,FBan) 
				select 0,t1.FName,999,'管理员',t3.FPlantArea,t3.FDivision,0 from t_User t1
				left join crm_CustContact t2 on t2.FToUser=t1.FID
				left join crm_CustomerTeam t3 on t3.FID=t2.FID and t3.FUserID=0
				where t2.FEntryID=@EntryID

                select count(1) from #table
                select * from #table
            drop table #table 
            ";
            SqlParameter[] sqlparams = new SqlParameter[] {
                new SqlParameter("@EntryID",EntryID)
            };
            return sqlHelper.GetDataSet(Query, sqlparams, CommandType.Text);
        }
        #endregion
    }
}
