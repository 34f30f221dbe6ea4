/*
 * Manages customer and lead pool records. It converts sales leads into one customer with contacts,
 * bindings, business information and logs. It also receives, assigns, regroups, deletes and
 * changes members of pooled records. SetBillTableName sets the shared Table, SeaTable,
 * LeaguerTable and ManageTable names that later SQL is built from, so the methods that use those
 * names call it before composing statements. ID lists pass through NormalizeIdList before being
 * spliced into IN clauses, and writes are gathered as statement and parameter pairs handed to
 * sqlHelper together; receive and distribute both end in UpdateToUser, which writes the new owner.
 */
using DorveLio.Common;
using DorveLio.Module;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// 按线索转化成客户
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <param name="_action">批量转化的操作名称不同</param>
        /// <returns></returns>
        public string TransformationSaleLead(string Data, int FUserID, string FID,string _action="转换")
        {
            // FID may hold several lead IDs. The first one is treated as the primary lead, both
            // for the customer's FSaleLead and for the customer's conversion log row.
            FID = NormalizeIdList(FID);
            // Points Table at the customer bill before anything else, because the FBusinessID
            // updates further down build "update " + Table and must hit the customer table.
            SetBillTableName((int)EnumBillKey.CRM_Customer);
            JObject jobj = (JObject)JsonConvert.DeserializeObject(Data);
            // Duplicate check against existing customers. A result of "name" or "address" stops
            // the conversion before any statement is built; any other result falls through to the
            // default branch.
            string msg = QueryCustomerNameOrAddress(jobj, "customer");
            switch (msg)
            {
                case "name":
                    return "已存在相同名称的客户";
                case "address":
                    return "已存在相同地址的客户";
                default:
                    // Collects the follow-up statements that go with the customer insert. Each key
                    // is a fresh array holding a Guid and the SQL, so keys never clash under
                    // reference equality. The {0} slot is not filled here: these statements are
                    // handed to ActionSaveData together with sql2, whose SELECT SCOPE_IDENTITY()
                    // yields the new customer key.
                    Dictionary<object[], SqlParameter[]> SQL_EntryList = new Dictionary<object[], SqlParameter[]>();
                    // Clears bindings for the new customer key before the inserts below add them,
                    // so the binding set matches AffiliatedCust exactly.
                    SQL_EntryList.Add(new object[] { Guid.NewGuid(), "delete from crm_CustomerBinding where FID={0}" }, null);
                    string binSQL = "";
                    List<SqlParameter> list1 = new List<SqlParameter>();
                    string FAffiliatedCust = jobj["AffiliatedCust"] == null ? "" : jobj["AffiliatedCust"].ToString();//关联客户
                    if (FAffiliatedCust != "")
                    {
                        // Builds one INSERT ... SELECT joined with UNION ALL, with one parameter
                        // per bound customer. For AffiliatedCust "7,9" the text is "select
                        // {0},@cust0,0" then "union all select {0},@cust1,0", with @cust0=7 and
                        // @cust1=9.
                        string[] arr = FAffiliatedCust.Split(',');
                        for (int j = 0; j < arr.Length; j++)
                        {
                            if (binSQL == "")
                            {
                                binSQL = "select {0},@cust" + j + ",0" + Environment.NewLine;
                            }
                            else
                            {
                                binSQL = binSQL + "union all select {0},@cust" + j + ",0" + Environment.NewLine;
                            }
                            list1.Add(new SqlParameter("@cust" + j, arr[j]));
                        }
                        if (binSQL != "")
                        {
                            string sql = "insert into crm_CustomerBinding(FID,FBindingID,FBingingType) " + binSQL;
                            SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, list1.ToArray());
                        }
                    }
                    // Keeps a dealer reference on only one customer. Any other customer holding
                    // the same value has it set to null, while FID<>{0} spares the new customer's
                    // own value.
                    if ((jobj["DealerReferences"] == null ? "" : jobj["DealerReferences"].ToString()) != "")
                    {
                        SQL_EntryList.Add(new object[] { Guid.NewGuid(), "update crm_Customer set FDealerReferences=null where FID<>{0} and FDealerReferences=@DealerRef" }, new SqlParameter[] { new SqlParameter("@DealerRef", jobj["DealerReferences"].ToString()) });
                    }
                    //添加联系人
                    JArray ary = JsonConvert.DeserializeObject<JArray>(jobj["ContactsData"].ToString());
                    for (int i = 0; i < ary.Count; i++)
                    {
                        // Inserts each contact under the new customer ({0}). Its identity is
                        // captured with SCOPE_IDENTITY and written to the transformation log,
                        // together with the lead ID taken from the parameters built for that
                        // contact.
                        string sql = @"
                declare @FContactID int;
                insert into crm_CustContact(FGetTime,FToDeptID,FDeptID,FCompanyID,FID,FName,FSex,FAuxiliaryDeptID,FPost,FNote,FMobilePhone,FPhone,FEmail,FAddress,FPostalCode,FToUser,FBillerID,FBillerDate,FSaleForm,FPlantArea,FDivision,FSaleLeadID) 
                select GETDATE(),@FToDeptID,@FDeptID,@FCompanyID,{0},@FName,@Sex,@AuxiliaryDept,@Post,@Node,@Mobile,@Phone,@Email,@Address,@PostalCode,@UserID,@FBillerID,getdate(),@FSaleForm,@FPlantArea,@FDivision,@FSaleLeadID
                SELECT @FContactID=SCOPE_IDENTITY();
                --联系人转换日志
                insert into crm_TransformationLog(FSaleLeadID,FBillID,FObjID,FUserID,FNote,FDate) 
                values(@FSaleLeadID,54,@FContactID,@FBillerID,@Node,getdate())                
                ";
                        SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, BLL_CRMAssist.Parameter((int)EnumBillKey.CRM_CustContact, FUserID, (JObject)ary[i]));
                    }
                    //线索进入转换日志
                    SQL_EntryList.Add(new object[] { Guid.NewGuid(), "update crm_SaleLead set FCustomerID={0} where FID in(" + FID + ")" }, null);
                    SQL_EntryList.Add(new object[] { Guid.NewGuid(), "update crm_Customer set FSaleLead =" + FID.Split(',')[0] + " where FID={0}" }, null);
                    // Builds the log row for the customer itself, keyed on the first lead. FNote
                    // is given DBNull.Value because a SqlParameter whose Value is null is treated
                    // as not supplied.
                    SqlParameter[] param3 = {
                    new SqlParameter("@FSaleLeadID",FID.Split(',')[0]),
                    new SqlParameter("@FUserID", FUserID),
                    new SqlParameter("@FNote",DBNull.Value)
                };
                    SQL_EntryList.Add(new object[] { Guid.NewGuid(), @"
            insert into crm_TransformationLog(FSaleLeadID,FBillID,FObjID,FUserID,FNote,FDate) 
            values(@FSaleLeadID,53,{0},@FUserID,@FNote,getdate())
            " }, param3);
                    //添加客户
                    string sql2 = @"
            insert into crm_Customer(FRelationStatus,FGetStatus,FGetTime,FType,FToDeptID,FDeptID,FCompanyID,FNumber,FName,FBillerID,FBillerDate,FToUser,FUsageLevel,FTrade,FForm,FNote,FMobilePhone,FPhone,FFax,FEmail,FWebsite,FAddress,FProvince,FCity,FCounty,FToSeaID,FIsDeal,FLatitude,FLongitude,FMapLocation,FAgentLevel,FMainProducts,FAgentBrand,FMarketAc,FHMI,FPLC,FVFD,FIsExact,FDealerReferences,FBusinessID,FBusinessOpportunityID,FStepping,FDriver,FSensor,FAnnualUsageJson) 
            values(@FRelationStatus,1,GETDATE(),@FType,@FToDeptID,@FDeptID,@FCompanyID,@FNumber,@FName,@BillerUserID,getdate(),@FToUser,@FUsageLevel,@FTrade,@FForm,@FNote,@FMobilePhone,@FPhone,@FFax,@FEmail,@FWebsite,@FAddress,@FProvince,@FCity,@FCounty,@FToSeaID,@FIsDeal,@FLatitude,@FLongitude,@FMapLocation,@FAgentLevel,@FMainProducts,@FAgentBrand,@FMarketAc,@FHMI,@FPLC,@FVFD,@FIsExact,@FDealerReferences,@FBusinessID,0,@FStepping,@FDriver,@FSensor,@FAnnualUsageJson);
            SELECT SCOPE_IDENTITY();
            ";
                    // Parameters are built for the owner taken from FToUser, which must be present
                    // and numeric. @BillerUserID separately records the user doing the conversion.
                    List<SqlParameter> list = BLL_CRMAssist.Parameter((int)EnumBillKey.CRM_Customer, Convert.ToInt32(jobj["FToUser"].ToString()), jobj).ToList();
                    list.Add(new SqlParameter("@BillerUserID", FUserID));
                    list.Add(new SqlParameter("@FBusinessID", SqlNull(jobj["FBusinessID"])));
                    string FBusinessInfo = jobj["Business"] == null ? "" : jobj["Business"].ToString();
                    //客户允许关联：如果有这个企业信息，根据企业社会信用代码去查询一下，如果存在这样的企业，则关联，如果不存在则新增一条并关联
                    if (FBusinessInfo != "")
                    {
                        JObject business = (JObject)JsonConvert.DeserializeObject(FBusinessInfo);
                        if (business.Count > 0)
                        {
                            string sql = "select FID from crm_BusinessInformation where FNumber=@FNumber";
                            SqlParameter[] param = { new SqlParameter("@FNumber", business["id"].ToString()) };
                            // This lookup runs immediately, outside the statement batch.
                            DataTable da = sqlHelper.ExecuteQuery(sql, param);
                            if (da.Rows.Count > 0)
                            {
                                SQL_EntryList.Add(new object[] { Guid.NewGuid(),
                                    "update " + Table + " set FBusinessID=@FBusinessID where FID={0}"
                                },new SqlParameter[]{
                                    new SqlParameter("@FBusinessID",Convert.ToInt64(da.Rows[0][0]))
                                });
                                SQL_EntryList.Add(new object[] { Guid.NewGuid(),
                                        "update crm_SaleLead set FBusinessID=@FBusinessID where FID in("+FID+")"
                                    },new SqlParameter[]{
                                    new SqlParameter("@FBusinessID",Convert.ToInt64(da.Rows[0][0]))
                                });
                            }
                            else
                            {
                                //新增一条
                                string businessSql = @"
                            insert into crm_BusinessInformation(FName,FNumber,FEstablishDate,FLegalPerson,FRegNo,FCreditNo,FRecordTime)
                            values(@FName,@FNumber,@FEstablishDate,@FLegalPerson,@FRegNo,@FCreditNo,GETDATE());
                            SELECT SCOPE_IDENTITY();
                            ";
                                SqlParameter[] param2 = {
                            new SqlParameter("@FName",business["name"].ToString()),
                            new SqlParameter("@FNumber",business["id"].ToString()),
                            new SqlParameter("@FEstablishDate",business["start_date"].ToString()),
                            new SqlParameter("@FLegalPerson",business["oper_name"].ToString()),
                            new SqlParameter("@FRegNo",business["reg_no"].ToString()),
                            new SqlParameter("@FCreditNo",business["credit_no"].ToString())
                        };
                                // The new business row is saved at once through its own
                                // ActionSaveData call with an empty statement list. It is
                                // therefore written before, and apart from, the customer batch.
                                object newFID = sqlHelper.ActionSaveData(businessSql, param2, new Dictionary<object[], SqlParameter[]>());
                                // If the returned value is not numeric, Convert.ToInt64 throws
                                // before either update is queued. The catch then leaves the
                                // customer and leads without a business link, and the conversion
                                // continues.
                                try
                                {
                                    SQL_EntryList.Add(new object[] { Guid.NewGuid(),
                                        "update "+Table+" set FBusinessID=@FBusinessID where FID={0}"
                                    },new SqlParameter[]{
                                        new SqlParameter("@FBusinessID",Convert.ToInt64(newFID))
                                    });
                                    SQL_EntryList.Add(new object[] { Guid.NewGuid(),
                                        "update crm_SaleLead set FBusinessID=@FBusinessID where FID in("+FID+")"
                                    },new SqlParameter[]{
                                        new SqlParameter("@FBusinessID",Convert.ToInt64(newFID))
                                    });
                                }
                                catch { }
                            }

                        }
                    }
                    // Runs the customer insert with all collected statements. The returned value
                    // is expected to be the new customer key.
                    object newFID1 = sqlHelper.ActionSaveData(sql2, list.ToArray(), SQL_EntryList);
                    try
                    {                        
                        // A result that cannot be converted to an int throws here, and the catch
                        // returns it as text. A zero or negative key returns the failure message
                        // instead.
                        if (Convert.ToInt32(newFID1) > 0)
                        {
                            string FCustomerName = "";
                            //成功则写联系人操作日志
                            for (int i = 0; i < ary.Count; i++)
                            {
                                //操作日志
                                OperationLog((int)EnumBillKey.CRM_SaleLead, ary[i]["FID"].ToString(), FUserID, _action);
                                //联系人转换日志
                                OperationLog((int)EnumBillKey.CRM_CustContact, sqlHelper.ExecuteScalar("select top 1 FEntryID from crm_CustContact where FID="+newFID1+" and FName=@FName order by FEntryID desc", new SqlParameter[] { new SqlParameter("@FName", ary[i]["FName"].ToString()) }).ToString(), FUserID, "销售线索【" + ary[i]["FName"].ToString() + "】" + _action);
                                // Builds the comma-joined name list for the customer log; contacts
                                // "A" then "B" give "A,B".
                                FCustomerName += (FCustomerName==""?"":",") + ary[i]["FName"].ToString();
                            }
                            //线索转换日志
                            OperationLog((int)EnumBillKey.CRM_Customer, newFID1.ToString(), FUserID, "销售线索【" + FCustomerName + "】" + _action);
                            // cat_PCC must hold at least three comma-separated parts, which are
                            // passed in order, together with the address field, to
                            // InsertDefaultPoint. Fewer parts throw and fall into the catch.
                            string[] arr = jobj["cat_PCC"].ToString().Split(',');
                            InsertDefaultPoint(Convert.ToInt32(newFID1), (int)EnumBillKey.CRM_Customer, jobj["address"].ToString(), arr[0], arr[1], arr[2]);
                            return "OK";
                        }
                        else
                        {
                            return "转换失败";
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception after the save, whether from logging, the contact lookup
                        // or cat_PCC, returns newFID1 as text instead of "OK", even though the
                        // customer batch has already run.
                        return newFID1.ToString();
                    }
            }
        }

        #region 公海领取、分配、（批量）改变分组  --2021-04-13
        /// <summary>
        /// 公海-领取
        /// </summary>
        /// <param name="FBillID">线索和客户</param>
        /// <param name="FUserID"></param>
        /// <param name="FIDs"></param>
        /// <param name="JsonData"></param>
        /// <param name="FDeptID"></param>
        /// <param name="FToDeptID"></param>
        /// <returns></returns>
        private string Sea_Receive(int FBillID, int FUserID, string FIDs, string JsonData, int FDeptID, int FToDeptID)
        {
            // Claims pool records for the calling user. All checks run in one batch of queries,
            // the first failing check returns its message, and only when all pass does
            // UpdateToUser make the caller the owner.
            FIDs = NormalizeIdList(FIDs);
            SetBillTableName(FBillID);//设置相应table
            JObject jsonObj = (JObject)JsonConvert.DeserializeObject(JsonData);
            // The ID count picks single versus batch wording and is the expected row count for the
            // permission check. A duplicated ID such as "3,3" counts 2 but matches only one row,
            // so it fails that check.
            int ids = FIDs.Split(',').Length;//判断是单条领取还是批量领取
            // Result sets, in order: voided rows; rows already received; rows in pools the user
            // belongs to or in ancestors of those pools; pools whose limit would be exceeded;
            // distinct pools of the request; records received again too soon.
            string sql = @"
            select 1 from " + Table + " where FBan=1 and FID in(" + FIDs + ") --判断作废"
            + @"
            select 1 from " + Table + " where FGetStatus=1 and FID in(" + FIDs + ") --判断是否有已经领取"
            +
            @"
            
            --成员的本级及上级
            ;WITH T
            AS( " +
            "SELECT FID,FParentID from " + SeaTable + " where FID in(select FID from " + LeaguerTable + " where FUserID= " + FUserID + ")" + Environment.NewLine +
            @"UNION ALL 
                SELECT U.FID,U.FParentID   
                FROM " + SeaTable + @" U INNER JOIN T ON U.FID=T.FParentID
            )
            select 1 from " + Table + " where FToSeaID in(select FID from T)  and (FID in(" + FIDs + "))--判断成员权限"
            +
            @"
            select FName=STUFF((SELECT '、'+FName FROM
            (
	            select tt.* from
	            (
		            --查询客户对应公海的最大保有量和即将增量

		            select FToSeaID,max(t2.FMax)FMax,max(t2.FName)FName,COUNT(1) as addQty 
		            from " + Table + @" tt
		            left join " + SeaTable + @" t2 on tt.FToSeaID=t2.FID
		            where tt.FID in(" + FIDs + @")
		            and t2.FMax>0 --最大保有量需>0
		            group by FToSeaID
	            ) tt
	            inner join
	            (
		            select FToSeaID ,COUNT(1) Qty 
		            from " + Table + " where FToUser=" + FUserID + " and isnull(FToSeaID,0)>0" + Environment.NewLine +
                    @"	group by FToSeaID
	            ) t1 on tt.FToSeaID=t1.FToSeaID and t1.Qty+tt.addQty>tt.FMax
            )xx FOR XML PATH('')), 1, 1, '')
            " +
                    @"
            select distinct FToSeaID from " + Table + " where FID in(" + FIDs + ") --批量领取判断" +

                    @"
            --N天内不能连续领取同一个客户
			select FName=STUFF((SELECT '、'+FName FROM
            (
                select t2.FName from crm_OperationLog t1
                left join " + Table + " t2 on t1.FBillID=" + (FBillID == (int)EnumBillKey.CRM_CustomerSea ? (int)EnumBillKey.CRM_Customer : (FBillID == (int)EnumBillKey.CRM_SaleLeadSea ? (int)EnumBillKey.CRM_SaleLead : FBillID)) + @" and t1.FObjID=t2.FID
                left join " + SeaTable + @" t3 on t2.FToSeaID=t3.FID 
                where t1.FOperType like '%领取%' and t1.FObjID in(" + FIDs + @") and t3.FGetRule!=0 and dateadd(day,t3.FGetRule,t1.FDate)>GETDATE()
            )xx FOR XML PATH('')), 1, 1, '')
            ";

            // GetDataSet returns one table per SELECT, so the table indexes below depend on the
            // query order above.
            DataSet ds = sqlHelper.GetDataSet(sql, null);
            if (ds.Tables[0].Rows.Count > 0)
            {
                if (ids == 1)
                {
                    return "数据已作废，领取失败！";
                }
                return "包含已作废数据，领取失败！";
            }

            if (ds.Tables[1].Rows.Count > 0)
            {
                if (ids == 1)
                {
                    return "数据已被领取，领取失败！";
                }
                return "包含已被领取的数据，领取失败！";
            }
            // Permission passes only when every requested ID lies in a pool reachable from the
            // user's memberships by walking FParentID upward. For example, membership in pool 8
            // whose parent is 2 allows records in 8 or 2.
            if (ds.Tables[2].Rows.Count != ids)
            {
                if (ids == 1)
                {
                    return "你无当前" + (FBillID == (int)EnumBillKey.CRM_Customer ? "公海" : "线索") + "池成员权限！";
                }
                return "包含无权限的" + (FBillID == (int)EnumBillKey.CRM_Customer ? "公海" : "线索") + "池数据，领取失败！";
            }
            //判断最大保有量
            string FName = ds.Tables[3].Rows[0][0].ToString();
            if (FName != "")
            {
                if (ids == 1)
                {
                    return FName + "，超出最大保有量，<br/>领取失败！";
                }
                return "以下" + (FBillID == (int)EnumBillKey.CRM_Customer ? "公海" : "线索") + "池超出最大保有量：<br/>" + FName;
            }
            // Batches must stay within one pool: more than one distinct FToSeaID rejects the
            // request. A single ID can never trip this check.
            if (ds.Tables[4].Rows.Count > 1)//判断批量的时候是否跨公海
            {
                return "只能批量领取同一" + (FBillID == (int)EnumBillKey.CRM_Customer ? "公海" : "线索") + "池的" + (FBillID == (int)EnumBillKey.CRM_Customer ? "客户！" : "线索！");
            }
            // Names records with a log entry whose operation type contains 领取 that is newer than
            // FGetRule days in their current pool; FGetRule 0 disables the rule. The join maps the
            // pool bill keys to their base bills, so the log is searched under the base bill's
            // key.
            string recentlyReceived = ds.Tables[5].Rows[0][0].ToString();//领取时间不在所属公海领取规则内，领取失败！
            if (recentlyReceived != "")
            {
                if (ids == 1)
                {
                    return recentlyReceived + "，领取时间不在所属" + (FBillID == (int)EnumBillKey.CRM_Customer ? "公海" : "线索") + "领取规则内，领取失败！";
                }
                return "以下" + (FBillID == (int)EnumBillKey.CRM_Customer ? "客户" : "线索") + "领取时间不在所属" + (FBillID == (int)EnumBillKey.CRM_Customer ? "公海" : "线索") + "池领取规则内：" + recentlyReceived;
            }
            // A missing or empty FToSeaID becomes 0, which leaves the record's pool unchanged in
            // UpdateToUser.
            int FToSeaID = jsonObj["FToSeaID"] == null ? 0 : (jsonObj["FToSeaID"].ToString() == "" ? 0 : Convert.ToInt32(jsonObj["FToSeaID"].ToString()));
            // Passes ToUserID 0, so the caller becomes the owner.
            return UpdateToUser(FBillID, FUserID, FIDs, new Dictionary<object[], SqlParameter[]>(), FDeptID, FToDeptID, "", 0, FToSeaID);
        }
        /// <summary>
        /// 修改归属人
        /// </summary>
        /// <param name="FBillID">业务单据ID</param>
        /// <param name="FUserID"></param>
        /// <param name="FIDs"></param>
        /// <param name="SQL_EntryList">额外添加的更新操作，传null即可</param>
        /// <param name="FDeptID">拥有者部门（对应前端的httpContext.UserInfo.DeptId）</param>
        /// <param name="FToDeptID">拥有者部门（对应前端的httpContext.UserInfo.ParentUnitID）</param>
        /// <param name="IsTr"></param>
        /// <param name="ToUserID"></param>
        /// <returns></returns>
        public string UpdateToUser(int FBillID, int FUserID, string FIDs, Dictionary<object[], SqlParameter[]> SQL_EntryList, int FDeptID, int FToDeptID, string IsTr = "", int ToUserID = 0, int FToSeaID = 0)
        {
            // Sets owner, department, company and receive time for the listed records and, for
            // customers, for their contacts. It then hands everything in SQL_EntryList to
            // sqlHelper together.
            FIDs = NormalizeIdList(FIDs);
            SetBillTableName(FBillID);//设置相应table
            // A non-zero ToUserID replaces FUserID as the new owner. Distribution therefore
            // assigns to the chosen user, while receiving keeps the caller.
            FUserID = ToUserID == 0 ? FUserID : ToUserID;//ToUserID==0表示FUserID是被批量添加成员的主人的用户ID
            // SQL_EntryList must not be null, since Count is read first. An empty dictionary is
            // swapped for a new one; a non-empty one keeps the caller's statements and gets the
            // updates appended.
            if (SQL_EntryList.Count < 1)
            {
                SQL_EntryList = new Dictionary<object[], SqlParameter[]>();
            }
            // FCompanyID comes from the root organisation (FParentID=0) that shares FCreateOrgID
            // with department FToDeptID; if none matches, the left joins write null. Contacts are
            // addressed by FEntryID and get no FGetStatus; other bills are addressed by FID with
            // FGetStatus set to 1. FToSeaID is written only when non-zero.
            string sql = @"
                update t1 set " + (FBillID == (int)EnumBillKey.CRM_CustContact ? "" : "t1.FGetStatus=1,") + "FGetTime=getdate(),FLastFollowUpDate=getdate(),FToUser=" + FUserID + ",t1.FDeptID=" + FDeptID + ",t1.FToDeptID=" + FToDeptID + @",t1.FCompanyID=t4.FID" + (FToSeaID == 0 ? "" : (",t1.FToSeaID=" + FToSeaID)) + @"
                from " + Table + @" t1
                --outer apply(select top 1 * from crm_OrgStructureEntry where FUserID=" + FUserID + " and FID=" + FToDeptID + @") t2 
                left join crm_OrgStructure t3 on t3.FID=" + FToDeptID + @"--t2.FID
                left join crm_OrgStructure t4 on t3.FCreateOrgID=t4.FCreateOrgID and t4.FParentID=0
                where t1." + (FBillID == (int)EnumBillKey.CRM_CustContact ? "FEntryID" : "FID") + " in(" + FIDs + @")
                ";
            SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, null);
            // For customers, all contacts under the listed customers follow the new owner too,
            // without touching their FToSeaID or FGetStatus.
            if (FBillID == (int)EnumBillKey.CRM_Customer)
            {
                sql = @"
                update t1 set FGetTime=getdate(),FLastFollowUpDate=getdate(),FToUser=" + FUserID + ",FDeptID=" + FDeptID + ",t1.FToDeptID=" + FToDeptID + @",t1.FCompanyID=t4.FID
                from crm_CustContact t1
                --outer apply(select top 1 * from crm_OrgStructureEntry where FUserID=" + FUserID + " and FID=" + FToDeptID + @") t2 
                left join crm_OrgStructure t3 on t3.FID=" + FToDeptID + @"--t2.FID
                left join crm_OrgStructure t4 on t3.FCreateOrgID=t4.FCreateOrgID and t4.FParentID=0
                where t1.FID in(" + FIDs + @")
                ";
                SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, null);
            }
            return sqlHelper.ExecuteSqlTranParas(SQL_EntryList);
        }

        /// <summary>
        /// 查询对应的部门id
        /// </summary>
        /// <param name="FToDeptID"></param>
        /// <returns></returns>
        public int FindToDept(int FToDeptID)
        {
            // Walks up from FToDeptID through FParentID, counting levels in L from 0, and returns
            // the nearest department with FIsADDept=1, the starting one included. For example,
            // unflagged 12 with flagged parent 5 gives 5; the result is 0 when no level is
            // flagged.
            string sql = @"
            ;WITH T
            AS( 
                SELECT t1.FID,t1.FParentID,t1.FIsADDept,0 L FROM crm_OrgStructure t1 where t1.FID=" + FToDeptID + @" 
                UNION ALL 
                SELECT U.FID,U.FParentID,U.FIsADDept,L+1   
                FROM crm_OrgStructure U INNER JOIN T ON U.FID=T.FParentID
            )
            select top 1 FID from t where FIsADDept=1 order by L 
            ";
            DataTable dt = sqlHelper.ExecuteQuery(sql);
            if (dt.Rows.Count > 0)
            {
                return Convert.ToInt32(dt.Rows[0]["FID"]);
            }
            return 0;
        }

        /// <summary>
        /// 公海-分配（同样适合线索池）
        /// </summary>
        /// <param name="FBillID">线索和客户</param>
        /// <param name="FUserID"></param>
        /// <param name="FIDs"></param>
        /// <param name="JsonData"></param>
        /// <param name="FDeptID"></param>
        /// <param name="FToDeptID"></param>
        /// <returns></returns>
        private string Sea_Distribution(int FBillID, int FUserID, string FIDs, string JsonData, int FDeptID, int FToDeptID)
        {
            // Assigns pool records to the user in FToUserID. The caller must pass
            // Sea_IsBanAndPower on the management table, the target user must pass
            // ToUser_Sea_Power_Over, and UpdateToUser then writes the new owner.
            FIDs = NormalizeIdList(FIDs);
            SetBillTableName(FBillID);//设置相应table
            JObject jsonObj = (JObject)JsonConvert.DeserializeObject(JsonData);
            // FToUserID is required and numeric; a missing key throws before any check runs.
            int FToUserID = Convert.ToInt32(jsonObj["FToUserID"].ToString());//领取人

            string sql = Sea_IsBanAndPower(Table, ManageTable, FUserID, FIDs);
            if (sql == "OK")
            {
                // Reads the optional target pool; a missing or empty value means 0, which leaves
                // the pool unchanged in UpdateToUser.
                int FToSeaID = jsonObj["FToSeaID"] == null ? 0 : (jsonObj["FToSeaID"].ToString() == "" ? 0 : Convert.ToInt32(jsonObj["FToSeaID"].ToString()));
                string str = ToUser_Sea_Power_Over("分配", Table, LeaguerTable, SeaTable, FToUserID, FIDs, FToSeaID);
                if (str != "OK")
                {
                    return str;
                }
                return UpdateToUser(FBillID, FUserID, FIDs, new Dictionary<object[], SqlParameter[]>(), FDeptID, FToDeptID, "分配", FToUserID, FToSeaID);
            }
            else
            {
                return sql;
            }
        }

        /// <summary>
        /// 公海-（批量）改变分组
        /// </summary>
        /// <param name="FBillID">线索和客户</param>
        /// <param name="FUserID"></param>
        /// <param name="FIDs"></param>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        private string Sea_ChangeSeaGroup(int FBillID, int FUserID, string FIDs, string JsonData)
        {
            // Moves unreceived records to another pool once the caller passes the management
            // check. Any received record blocks the whole request.
            FIDs = NormalizeIdList(FIDs);
            SetBillTableName(FBillID);
            JObject jsonObj = (JObject)JsonConvert.DeserializeObject(JsonData);
            // FToSeaID is required here, unlike in receive and distribute.
            int FToSeaID = Convert.ToInt32(jsonObj["FToSeaID"].ToString());//分组
            string sql = Sea_IsBanAndPower(Table, ManageTable, FUserID, FIDs);
            if (sql == "OK")
            {
                sql = "select 1 from " + Table + " where FGetStatus=1 and FID in(" + FIDs + ") --判断是否有已经领取";
                if (sqlHelper.GetDataSet(sql, null).Tables[0].Rows.Count > 0)
                {
                    if (FIDs.Split(',').Length == 1)
                    {
                        return "数据已被领取，改变分组失败！";
                    }
                    return "包含已被领取的数据，改变分组失败！";
                }

                Dictionary<object[], SqlParameter[]> SQL_EntryList = new Dictionary<object[], SqlParameter[]>();
                // Only CRM_Customer writes crm_Customer; any other bill key updates crm_SaleLead.
                // The received check above, by contrast, used Table.
                sql = "update " + (FBillID == (int)EnumBillKey.CRM_Customer ? "crm_Customer" : "crm_SaleLead") + " set FToSeaID=" + FToSeaID + " where FID in(" + FIDs + ")";
                SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, null);
                return sqlHelper.ExecuteSqlTranParas(SQL_EntryList);
            }
            else
            {
                return sql;
            }
        }

        /// <summary>
        /// 公海-删除--yes
        /// </summary>
        /// <param name="FBillID">线索和客户</param>
        /// <param name="FUserID"></param>
        /// <param name="FIDs"></param>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        private string Sea_Delete(int FBillID, int FUserID, string FIDs, string JsonData)
        {
            // Checks, in order, service-request use for customers, void status and management
            // rights. Only then does it remove the records together with their dependent rows.
            FIDs = NormalizeIdList(FIDs);
            if (FBillID == (int)EnumBillKey.CRM_Customer)
            {
                // A customer referenced as either the service or the requesting customer in any
                // service request blocks the whole batch.
                string sql = "select count(1) from crm_WorkServiceReq where FServiceCustID in(" + FIDs + ") or FReqCustID in(" + FIDs + ")";
                if (sqlHelper.ExecuteScalar(sql, null) > 0)
                {
                    return "该客户在服务工单中有服务记录，不能删除";
                }
            }
            string str = IsBanStatus(FBillID, FIDs);
            if (str != "OK")
            {
                return str;
            }

            SetBillTableName(FBillID);
            // SetBillTableName must run first, because Sea_IsBanAndPower is given Table and
            // ManageTable.
            string sql2 = Sea_IsBanAndPower(Table, ManageTable, FUserID, FIDs);
            if (sql2 == "OK")
            {
                Dictionary<object[], SqlParameter[]> SQL_EntryList = new Dictionary<object[], SqlParameter[]>();
                string sql = "";
                if (FBillID == (int)EnumBillKey.CRM_Customer)
                {
                    sql = "delete crm_Customer where FID in(" + FIDs + ")";
                    SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, null);
                    sql = "delete crm_CustomerTeam where FID in(" + FIDs + ")";
                    SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, null);
                    // Contact team rows are found through crm_CustContact, so this delete has to
                    // be queued before the contacts themselves are deleted.
                    sql = "delete crm_CustContactTeam where FID in(select FEntryID from crm_CustContact where FID in(" + FIDs + "))";
                    SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, null);
                    sql = "delete crm_CustContact where FID in(" + FIDs + ")";
                    SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, null);
                }
                else if (FBillID == (int)EnumBillKey.CRM_SaleLead)
                {
                    sql = "delete crm_SaleLead where FID in(" + FIDs + ")";
                    SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, null);
                    sql = "delete crm_SaleLeadTeam where FID in(" + FIDs + ")";
                    SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, null);
                }
                else
                {
                    // Other bill keys return here after the checks have passed, with nothing
                    // queued or logged.
                    return "参数错误";
                }
                // The log entry is written before the deletes run. It is removed again through
                // DeleteOperationLog when the batch result is anything but "OK".
                OperationLog(FBillID, FIDs, FUserID, "删除");
                string result1 = sqlHelper.ExecuteSqlTranParas(SQL_EntryList);
                if (result1 != "OK")
                {
                    DeleteOperationLog(FBillID, FIDs, FUserID, "删除");
                }
                return result1;
            }
            else
            {
                return sql2;
            }
        }

        /// <summary>
        /// 公海-批量添加/批量移除成员--yes
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FUserID"></param>
        /// <param name="FIDs"></param>
        /// <param name="JsonData"></param>
        /// <param name="Action">批量添加成员/批量移除成员</param>
        /// <returns></returns>
        private string Sea_UpdateMember(int FBillID, int FUserID, string FIDs, string JsonData, string Action)
        {
            // Adding and removing both start by deleting the listed users from every listed pool.
            // Removal stops there; adding then inserts each pair, so repeating an add creates no
            // duplicates.
            FIDs = NormalizeIdList(FIDs);
            SetBillTableName(FBillID);
            Dictionary<object[], SqlParameter[]> SQL_EntryList = new Dictionary<object[], SqlParameter[]>();
            JObject jsonObj = (JObject)JsonConvert.DeserializeObject(JsonData);
            // FUserIDs is required and is normalised like FIDs, since it is spliced into the IN
            // clause.
            string userIds = NormalizeIdList(jsonObj["FUserIDs"].ToString());
            string sql = "delete from " + LeaguerTable + " where FID in(" + FIDs + ") and FUserID in(" + userIds + ")";
            SQL_EntryList.Add(new object[] { Guid.NewGuid(), sql }, null);
            if (Action == "批量添加成员")
            {
                string[] idsArr = FIDs.Split(',');
                string[] userIdsArr = userIds.Split(',');
                List<SqlParameter> paramList = new List<SqlParameter>();
                // Builds one INSERT per pool. For FIDs "4,6" and users "10,11", the first entry is
                // "select @FID0,@FUserID0 union all select @FID0,@FUserID1". Clearing paramList
                // does not affect earlier entries, because ToArray copies the parameters into a
                // new array.
                for (int i = 0; i < idsArr.Length; i++)
                {
                    string sql2 = "";
                    paramList.Clear();
                    for (int j = 0; j < userIdsArr.Length; j++)
                    {
                        sql2 = sql2 + (sql2 == "" ? "" : " union all ") + "select @FID" + i + ",@FUserID" + j + " " + Environment.NewLine;
                        paramList.Add(new SqlParameter("@FUserID" + j, userIdsArr[j]));
                    }
                    paramList.Add(new SqlParameter("@FID" + i, idsArr[i]));
                    SQL_EntryList.Add(new object[] { Guid.NewGuid(), " insert into " + LeaguerTable + "(FID,FUserID) " + Environment.NewLine + " " + sql2 }, paramList.ToArray());
                }
            }
            return sqlHelper.ExecuteSqlTranParas(SQL_EntryList);
        }

        /// <summary>
        /// 判断作废状态
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FIDs"></param>
        /// <returns></returns>
        public string IsBanStatus(int FBillID, string FIDs)
        {
            string tableName = "";
            // Maps the bill key to its table. CRM_SaleLeadSea and CRM_CustomerSea return "OK"
            // without running a query.
            if (FBillID == (int)EnumBillKey.CRM_Customer || FBillID == 55)
            {
                tableName = "crm_Customer";
            }
            else if (FBillID == (int)EnumBillKey.CRM_SaleLead || FBillID == 57)
            {
                tableName = "crm_SaleLead";
            }
            else if (FBillID == (int)EnumBillKey.CRM_CustContact)
            {
                tableName = "crm_CustContact";
            }
            else if (FBillID == (int)EnumBillKey.CRM_SaleLeadSea)
            {
                return "OK";//线索关闭线索无是否作废，
            }
            else if (FBillID == (int)EnumBillKey.CRM_CustomerSea)
            {
                return "OK";//线索置为无效线索自己校验了
            }

            FIDs = NormalizeIdList(FIDs);
            int ids = FIDs.Split(',').Length;
            // Contacts are matched by FEntryID, customers and leads by FID. Any voided row fails
            // the request, with single or batch wording.
            string sql = @"
            select 1 from " + tableName + " where FBan=1 and " + (tableName == "crm_CustContact" ? "FEntryID" : "FID") + " in(" + FIDs + ") --判断作废";
            if (sqlHelper.GetDataSet(sql, null).Tables[0].Rows.Count > 0)
            {
                if (ids == 1)
                {
                    return "数据已作废，不允许业务操作！";
                }
                return "包含已作废数据，操作失败！";
            }
            return "OK";
        }

        /// <summary>
        /// 检查客户转移公海的规则
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FIDs"></param>
        /// <returns></returns>
        public string CheckCustSeaTran(int FBillID, string FIDs)
        {
            // Lists the names of requested records whose pool has FTransferRule 0. The check
            // passes when none or all of the records are listed; a mix is refused with the names,
            // so those records can be moved on their own.
            FIDs = NormalizeIdList(FIDs);
            SetBillTableName(FBillID);
            string sql = @"select stuff((select ','+t1.FName from " + Table + " t1 "
            + @"left join " + SeaTable + " t2 on t1.FToSeaID=t2.FID"
            + @" where t1.FID in(" + FIDs + ") and t2.FTransferRule=0 for xml path('')),1,1,'') FName";
            DataTable dt = sqlHelper.ExecuteQuery(sql);
            string FName = dt.Rows[0][0].ToString();
            if (FName == "")
            {
                return "OK";
            }
            else if (FName.Split(',').Length == FIDs.Split(',').Length)
            {
                return "OK";
            }
            else
            {
                return "以下客户所属公海规定领取后不允许改变公海：【" + dt.Rows[0][0].ToString() + "】，您可单独转移这些客户";
            }
        }

        /// <summary>
        /// 将逗号分隔的ID列表规范为整数列表
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static string NormalizeIdList(string ids)
        {
            // Trims each comma-separated piece and reparses it as a long, so " 12, 007" becomes
            // "12,7". An empty piece, a non-number, a value beyond long or a null list throws
            // before any SQL is built.
            return string.Join(",", ids.Split(',').Select(s => long.Parse(s.Trim()).ToString()).ToArray());
        }
        #endregion
    }
}
