/*
 * Routes CRM toolbar actions, named by Chinese action strings, to the matching handler and builds
 * the save statements for customers, contacts, sales leads and public-pool ("sea") records.
 * ButtonMethod and Sea_ButtonMethod compare the action text and hand the bill ID, user, ID list
 * and JSON form data to one private method. Each handler returns a message string, and "OK" means
 * success. The dispatchers then write an operation log for actions whose handlers do not log
 * themselves. Save and SaveSea each parse the JSON and run checks that can return early. They then
 * queue dependent statements in a dictionary and pass them with the main insert or update to
 * sqlHelper.ActionSaveData.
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
using System.Data.SqlTypes;

namespace DorveLio.BLL
{
    /// <summary>
    /// crm公用类方法
    /// </summary>
    public partial class BLL_CRMPublic
    {
        #region 单据类按钮
        /// <summary>
        /// 单据类按钮判断方法
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="_action"></param>
        /// <param name="FUserID"></param>
        /// <param name="FIDs"></param>
        /// <param name="JsonData"></param>
        /// <param name="FToDeptID"></param>
        /// <returns></returns>
        public string ButtonMethod(int FBillID, string _action, int FUserID, string FIDs, string JsonData, int FDeptID, int FToDeptID)
        {
            string msg;
            // Add and modify share one path. Every other action string needs its own branch, and
            // an unmatched string falls through to the "参数错误" message.
            if (_action == "新增" || _action == "修改")//公用方法都是这两个方法，其他操作要另外添加
            {
                // Customers, contacts and sales leads go through the general bill save. Any other
                // bill ID is handled as a sea definition by SaveSea.
                if (FBillID == (int)EnumBillKey.CRM_Customer || FBillID == (int)EnumBillKey.CRM_CustContact || FBillID == (int)EnumBillKey.CRM_SaleLead)
                {
                    // Here FIDs must hold one integer ID, such as "15". Convert.ToInt32 throws on
                    // a comma-separated list like "15,16".
                    msg = Save(FBillID, _action, JsonData, Convert.ToInt32(FIDs), FUserID);
                }
                else
                {
                    msg = SaveSea(FBillID, _action, JsonData, Convert.ToInt32(FIDs), FUserID);
                }
            }
            else if (_action == "删除")
            {
                msg = Delete(FBillID, FUserID, JsonData, FIDs);
            }
            else if (_action == "转移")
            {
                msg = Transfer(FBillID, FUserID, FIDs, JsonData, FDeptID, FToDeptID);
            }
            else if (_action == "退回公海池")
            {
                msg = ReturnSea(FBillID, FUserID, FIDs, JsonData);
            }
            else if (_action == "作废")
            {
                msg = Discard(FBillID, FUserID, FIDs, JsonData);
            }
            else if (_action == "新增团队成员")
            {
                msg = AddTeamUser(FBillID, Convert.ToInt32(FIDs), FUserID, JsonData);
            }
            else if (_action == "修改团队成员")
            {
                msg = EditTeamUser(FBillID, Convert.ToInt32(FIDs), FUserID, JsonData);
            }
            else if (_action == "移除团队成员")
            {
                msg = RemoveTeamUser(FBillID, Convert.ToInt32(FIDs), FUserID, JsonData);
            }
            else if (_action == "反禁用团队成员")
            {
                msg = DeDisableTeamMember(FBillID, Convert.ToInt32(FIDs), FUserID, JsonData);
            }
            else if (_action == "合并")
            {
                msg = Merge(FBillID, _action, JsonData, FIDs, FUserID);
            }
            else if (_action == "转换")
            {
                msg = TransformationSaleLead(JsonData, FUserID, FIDs, _action);
            }
            else
            {
                msg = "参数错误";
            }
            // Save and SaveSea write their own log entry with the saved key, so add and modify are
            // skipped here to keep one entry per save. Log only when the handler returned exactly
            // "OK". The customer save returns the JSON key instead, so it never reaches this line
            // either way.
            if (msg == "OK" && _action != "删除" && _action != "合并" && _action != "新增" && _action != "修改" && _action != "转换")
            {
                //日志记录
                OperationLog(FBillID, FIDs, FUserID, _action);
            }
            return msg;
        }

        #endregion

        #region 公海按钮
        /// <summary>
        /// 公海按钮判断方法
        /// </summary>
        /// <param name="_action"></param>
        /// <param name="FUserID"></param>
        /// <param name="FIDs"></param>
        /// <param name="JsonData"></param>
        /// <param name="FToDeptID"></param>
        /// <returns></returns>
        public string Sea_ButtonMethod(int FBillID, string _action, int FUserID, string FIDs, string JsonData, int FDeptID, int FToDeptID)
        {
            string msg;
            // Handles the sea-pool buttons in the same way. Every handler receives the raw FIDs
            // string, so these actions can take a comma-separated list.
            if (_action == "领取")
            {
                msg = Sea_Receive(FBillID, FUserID, FIDs, JsonData, FDeptID, FToDeptID);
            }
            else if (_action == "分配")
            {
                msg = Sea_Distribution(FBillID, FUserID, FIDs, JsonData, FDeptID, FToDeptID);
            }
            else if (_action == "改变分组")
            {
                msg = Sea_ChangeSeaGroup(FBillID, FUserID, FIDs, JsonData);
            }
            else if (_action == "删除")
            {
                msg = Sea_Delete(FBillID, FUserID, FIDs, JsonData);
            }
            else if (_action == "批量删除成员" || _action == "批量添加成员")
            {
                msg = Sea_UpdateMember(FBillID, FUserID, FIDs, JsonData, _action);
            }
            else
            {
                msg = "参数错误";
            }
            // Every sea action except delete is logged here after an "OK" result.
            if (msg == "OK" && _action != "删除")
            {
                //日志记录
                OperationLog(FBillID, FIDs, FUserID, _action);
            }
            return msg;
        }

        #endregion

        #region 单据保存
        /// <summary>
        /// 单据新增保存
        /// </summary>
        /// <param name="_action"></param>
        /// <param name="JsonData"></param>
        /// <param name="FID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        private string Save(int FBillID, string _action, string JsonData, int FID, int FUserID)
        {
            // Runs before any statement below that concatenates Table into SQL.
            SetBillTableName(FBillID);
            JObject obj = (JObject)JsonConvert.DeserializeObject(JsonData);
            string TextData = "";
            // Builds one string from the contact fields for the sensitive-word check. Customers
            // add fax and url, while contacts and leads add Postal. Missing keys add nothing, so
            // the check sees, for example, "AcmeLtd138..." when only name and mobile are present.
            if (FBillID == (int)EnumBillKey.CRM_Customer)
            {
                TextData = obj["name"] + (obj["node"] == null ? "" : obj["node"].ToString()) + (obj["mobile"] == null ? "" : obj["mobile"].ToString()) + (obj["phone"] == null ? "" : obj["phone"].ToString()) + (obj["fax"] == null ? "" : obj["fax"].ToString()) +
                    (obj["email"] == null ? "" : obj["email"].ToString()) + (obj["address"] == null ? "" : obj["address"].ToString()) + (obj["url"] == null ? "" : obj["url"].ToString());
            }
            else if (FBillID == (int)EnumBillKey.CRM_CustContact)
            {
                TextData = obj["name"] + (obj["node"] == null ? "" : obj["node"].ToString()) + (obj["mobile"] == null ? "" : obj["mobile"].ToString()) + (obj["phone"] == null ? "" : obj["phone"].ToString()) + (obj["email"] == null ? "" : obj["email"].ToString()) +
                    (obj["address"] == null ? "" : obj["address"].ToString()) + (obj["Postal"] == null ? "" : obj["Postal"].ToString());
            }
            else if (FBillID == (int)EnumBillKey.CRM_SaleLead)
            {
                TextData = obj["name"] + (obj["node"] == null ? "" : obj["node"].ToString()) + (obj["mobile"] == null ? "" : obj["mobile"].ToString()) + (obj["phone"] == null ? "" : obj["phone"].ToString()) + (obj["email"] == null ? "" : obj["email"].ToString()) +
                    (obj["address"] == null ? "" : obj["address"].ToString()) + (obj["Postal"] == null ? "" : obj["Postal"].ToString());
            }
            //敏感词过滤
            ApiResult result = TextSecCheck(TextData);
            // A failed text check returns the checker's own message and stops before any database
            // write.
            if (result.Code != "ok")
            {
                return result.Result.ToString();
            }
            // The name/address duplicate check runs only when a customer is created. An edit may
            // keep its existing name or address.
            if (_action != "修改" && FBillID == (int)EnumBillKey.CRM_Customer)
            {
                string errorMsg = QueryCustomerNameOrAddress(obj, "customer");
                switch (errorMsg)
                {
                    case "name":
                        return "已存在相同名称的客户";
                    case "address":
                        return "已存在相同地址的客户";
                }
            }
            // A new lead is refused when another lead already has the same mobile number and
            // company name. Blank values are compared as empty strings.
            if (_action != "修改" && FBillID == (int)EnumBillKey.CRM_SaleLead)
            {
                //如果存在相同客户名称，则转为新增联系人
                string sql = " select count(1) from crm_SaleLead where FMobilePhone=@FMobilePhone and FCompanyName=@FCompanyName ";
                SqlParameter[] countParameters = new SqlParameter[]
                {
                    new SqlParameter("@FMobilePhone", obj["mobile"] == null ? "" : obj["mobile"].ToString()),
                    new SqlParameter("@FCompanyName", obj["CompanyName"] == null ? "" : obj["CompanyName"].ToString())
                };
                if (sqlHelper.ExecuteScalar(sql, countParameters) > 0)
                {
                    return "已存在手机号码与公司名称皆相同的销售线索";
                }
                // When the company name matches an existing customer, no lead is saved. A contact
                // is added under that customer instead, and its AddContactOK/AddContactFail result
                // is returned.
                if (QueryCustomerNameOrAddress(obj, "lead") == "name")
                {
                    return SaleLeadGenerateContacts(obj, FUserID);
                }
            }
            // Collects follow-up statements for ActionSaveData to run with the main statement.
            // Each key is a new object array holding a fresh Guid and the SQL. The value is its
            // parameters, or null when the SQL has none.
            Dictionary<object[], SqlParameter[]> keyValuePairs = new Dictionary<object[], SqlParameter[]>();
            //修改时
            if (_action == "修改")
            {
                // Edits are checked in this order: the record's disabled status first, then the
                // user's FEdit permission on this FID. The first non-"OK" message is returned
                // unchanged.
                string status = IsBanStatus(FBillID, FID.ToString());
                if (status != "OK")
                {
                    return status;
                }
                string power = Is_QEDT_PowerStatus(FBillID, FUserID, "FEdit", FID.ToString());
                if (power != "OK")
                {
                    return power;
                }
            }
            // The main insert or update SQL and its parameters come from BLL_CRMAssist for the
            // bill and action.
            string sqlMain = BLL_CRMAssist.Sql(FBillID, _action, FID);
            if (FBillID == (int)EnumBillKey.CRM_Customer)
            {
                // Customer bindings are fully replaced. All existing rows for this FID are deleted
                // before the new list is inserted, so an empty AffiliatedCust leaves the customer
                // with no bindings.
                keyValuePairs.Add(new object[] { Guid.NewGuid(), "delete from crm_CustomerBinding where FID={0}" }, null);

                string sqlBind = "";
                List<SqlParameter> parametersBind = new List<SqlParameter>();
                string FAffiliatedCust = obj["AffiliatedCust"] == null ? "" : obj["AffiliatedCust"].ToString();
                if (FAffiliatedCust != "")
                {
                    string[] CustID = FAffiliatedCust.Split(',');
                    // Turns the comma list into one insert. "5,9" becomes "select {0},@cust0,0
                    // union all select {0},@cust1,0" with @cust0="5" and @cust1="9", and each row
                    // has binding type 0.
                    for (int i = 0; i < CustID.Length; i++)
                    {
                        if (sqlBind == "")
                        {
                            sqlBind = "select {0},@cust" + i + ",0" + Environment.NewLine;
                        }
                        else
                        {
                            sqlBind += "union all select {0},@cust" + i + ",0" + Environment.NewLine;
                        }
                        parametersBind.Add(new SqlParameter("@cust" + i, CustID[i]));
                    }
                    if (sqlBind != "")
                    {
                        string sql = "insert into crm_CustomerBinding(FID,FBindingID,FBingingType) " + sqlBind;
                        keyValuePairs.Add(new object[] { Guid.NewGuid(), sql }, parametersBind.ToArray());
                    }
                }
                // A DealerReferences value is cleared from every other customer, so at most one
                // customer keeps it after this save.
                if ((obj["DealerReferences"] == null ? "" : obj["DealerReferences"].ToString()) != "")
                {
                    keyValuePairs.Add(new object[] { Guid.NewGuid(), "update crm_Customer set FDealerReferences=null where FID<>{0} and FDealerReferences=@DealerReferences" }, new SqlParameter[] {
                        new SqlParameter("@DealerReferences", obj["DealerReferences"].ToString())
                    });
                }
            }
            if (FBillID == (int)EnumBillKey.CRM_Customer || FBillID == (int)EnumBillKey.CRM_SaleLead)
            {
                // Business holds the company-registry record as a nested JSON string. An empty
                // object adds no statements.
                string business = obj["Business"] == null ? "" : obj["Business"].ToString();
                if (business != "")
                {
                    JObject value = (JObject)JsonConvert.DeserializeObject(business);
                    if (value.Count > 0)
                    {
                        // Registry rows are matched by FNumber, the record's "id" value. An
                        // existing row is linked by its FID without being changed.
                        string sql1 = "select FID from crm_BusinessInformation where FNumber=@FNumber";
                        SqlParameter[] parameters = new SqlParameter[]
                        {
                            new SqlParameter("@FNumber",value["id"].ToString())
                        };
                        DataTable dt = sqlHelper.ExecuteQuery(sql1, parameters);
                        if (dt.Rows.Count > 0)//更新工商信息中的相应字段
                        {
                            keyValuePairs.Add(new object[] { Guid.NewGuid(), "update " + Table + " set FBusinessID=@FBusinessID where FID={0}" }, new SqlParameter[] {
                                new SqlParameter("@FBusinessID",Convert.ToInt64(dt.Rows[0][0]))
                            });
                        }
                        else//在工商信息表中新增一条数据
                        {
                            // The new registry row is written right away in its own ActionSaveData
                            // call with no dependents, ahead of the main save. SCOPE_IDENTITY
                            // gives its new FID.
                            string sql2 = @"
                            insert into crm_BusinessInformation(FName,FNumber,FEstablishDate,FLegalPerson,FRegNo,FCreditNo,FRecordTime)
                            values(@FName,@FNumber,@FEstablishDate,@FLegalPerson,@FRegNo,@FCreditNo,GETDATE());
                            SELECT SCOPE_IDENTITY();
                            ";
                            SqlParameter[] parameters1 = new SqlParameter[]
                            {
                                    new SqlParameter("@FName",value["name"].ToString()),
                                    new SqlParameter("@FNumber",value["id"].ToString()),
                                    new SqlParameter("@FEstablishDate",value["start_date"].ToString()),
                                    new SqlParameter("@FLegalPerson",value["oper_name"].ToString()),
                                    new SqlParameter("@FRegNo",value["reg_no"].ToString()),
                                    new SqlParameter("@FCreditNo",value["credit_no"].ToString())
                            };
                            object id = sqlHelper.ActionSaveData(sql2, parameters1, new Dictionary<object[], SqlParameter[]>());
                            // If the returned id does not convert to a long, the FBusinessID link
                            // is not queued and the save continues without it.
                            try
                            {
                                keyValuePairs.Add(new object[] { Guid.NewGuid(), "update " + Table + " set FBusinessID=@FBusinessID where FID={0}" }, new SqlParameter[] {
                                new SqlParameter("@FBusinessID",Convert.ToInt64(id))
                                });
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            // Runs the main statement together with every queued statement. The result is expected
            // to be the record's key, or some other value such as an error text.
            object msg = sqlHelper.ActionSaveData(sqlMain, BLL_CRMAssist.Parameter(FBillID, FUserID, obj), keyValuePairs);
            try
            {
                // A key above zero counts as success. A non-numeric result makes Convert.ToInt64
                // throw, which is caught below.
                if (Convert.ToInt64(msg) > 0)
                {
                    OperationLog(FBillID, msg.ToString(), FUserID, _action);
                    if (FBillID == (int)EnumBillKey.CRM_Customer)
                    {
                        if (_action == "新增")
                        {
                            //新增客户的话插入一個默認地址點
                            string[] cat_PCC = obj["cat_PCC"].ToString().Split(',');
                            // Only a new customer gets a default address point. cat_PCC must have
                            // at least three comma-separated parts, so "a,b,c" passes a, b and c.
                            InsertDefaultPoint(Convert.ToInt32(msg), FBillID, obj["address"].ToString(), cat_PCC[0], cat_PCC[1], cat_PCC[2]);
                        }

                        // Product usage and HMI analysis are saved after each successful customer
                        // add or edit. An exception in these follow-up steps lands in the catch,
                        // which returns the key as plain text instead of JSON.
                        SaveCustProductUsage(Convert.ToInt64(msg), obj["ProductUsage"].ToString(), FUserID, false);

                        SaveHMIAnalysis(FUserID, msg.ToString(), obj["FHmiData"].ToString(), false);

                        // Customers return their key as JSON so the caller can use the new ID.
                        // Contacts and leads return "OK".
                        return JsonHelper.ToJson(msg);

                    }
                    return "OK";
                }
                else
                {
                    return "新增失败";
                }
            }
            catch (Exception e)
            {
                // A non-numeric save result is passed back as the message.
                return msg.ToString();
            }
        }

        /// <summary>
        /// 销售线索新增时如果存在重名客户则转为新增联系人
        /// </summary>
        private string SaleLeadGenerateContacts(JObject JsonData, int FUserID)
        {
            // Refuses when a contact with this mobile number already exists under a customer whose
            // name equals the lead's company name.
            string sql = @"
            select count(1) from crm_CustContact t1
            left join crm_Customer t2 on t1.FID=t2.FID
            where t2.FName=@CompanyName and t1.FMobilePhone=@Mobile
            ";
            SqlParameter[] countParameters = new SqlParameter[] {
                    new SqlParameter("@CompanyName", JsonData["CompanyName"] == null ? "" : JsonData["CompanyName"].ToString()),
                    new SqlParameter("@Mobile", JsonData["mobile"] == null ? "" : JsonData["mobile"].ToString())
            };
            if (sqlHelper.ExecuteScalar(sql, countParameters) > 0)
            {
                return "已存在同名客户以及同手机号码联系人";
            }
            Dictionary<object[], SqlParameter[]> keyValuePairs = new Dictionary<object[], SqlParameter[]>();
            // Copies FID, department, company and owner (FToUser) from the first customer with
            // that name into the new contact. The current user is recorded as the biller. If no
            // customer name matches, the select inserts no row.
            sql = @"
                insert into crm_CustContact(FID,FName,FSex,FToDeptID,FCompanyID,FAuxiliaryDeptID,/*FAuxiliaryPostID,FDeptName,*/FPost,FNote,FMobilePhone,FEmail,FPhone,FToUser,FBillerID,FBillerDate)
                select top 1 FID,@FName,@FSex,FToDeptID,FCompanyID,@FAuxiliaryDeptID,/*@FAuxiliaryPostID,@DeptName,*/@Post,@FNote,@FMobilePhone,@FEmail,@FPhone,FToUser,@FToUser,getdate() from crm_Customer 
                where FName=@CompanyName;
                SELECT SCOPE_IDENTITY()
                ";
            // The note records the lead name and company name from which this contact was created.
            SqlParameter[] parameters = new SqlParameter[] {
                    new SqlParameter("@Number",(JsonData["number"]!=null&&JsonData["number"].ToString()!="")?(object)JsonData["number"].ToString():DBNull.Value),
                    new SqlParameter("@FName",(JsonData["name"]!=null&&JsonData["name"].ToString()!="")?(object)JsonData["name"].ToString(): DBNull.Value),
                    new SqlParameter("@FSex",(JsonData["sex"]!=null&&JsonData["sex"].ToString()!="")?(object)JsonData["sex"].ToString():DBNull.Value),
                    new SqlParameter("@FAuxiliaryDeptID",(JsonData["AuxiliaryDept"]!=null&&JsonData["AuxiliaryDept"].ToString()!="")?(object)JsonData["AuxiliaryDept"].ToString(): DBNull.Value),
                    new SqlParameter("@FNote", "新增线索("+JsonData["name"]+")时，系统检测已存在同名客户("+JsonData["CompanyName"]+")，转新增联系人"),
                    new SqlParameter("@FMobilePhone",(JsonData["mobile"]!=null&&JsonData["mobile"].ToString()!="")?(object)JsonData["mobile"].ToString():DBNull.Value),
                    new SqlParameter("@FPhone",(JsonData["phone"]!=null&&JsonData["phone"].ToString()!="")?(object)JsonData["phone"].ToString():DBNull.Value),
                    new SqlParameter("@FEmail",(JsonData["email"]!=null&&JsonData["email"].ToString()!="")?(object)JsonData["email"].ToString():DBNull.Value),
                    new SqlParameter("@FToUser",FUserID),
                    new SqlParameter("@Post",(JsonData["Post"]!=null&&JsonData["Post"].ToString()!="")?(object)JsonData["Post"].ToString():DBNull.Value),
                    new SqlParameter("@CompanyName", JsonData["CompanyName"] == null ? "" : JsonData["CompanyName"].ToString()),
            };
            object result = sqlHelper.ActionSaveData(sql, parameters, keyValuePairs);
            int id = 0;
            // Only a result that parses as an int counts as success. It is logged under the
            // contact bill, not the lead bill.
            if (int.TryParse(result.ToString(), out id))
            {
                OperationLog((int)EnumBillKey.CRM_CustContact, id.ToString(), FUserID, "新增线索存在同名客户，转新增联系人");
                return "AddContactOK";
            }
            else
            {
                return "AddContactFail";
            }
        }

        #endregion

        #region 公海保存
        /// <summary>
        /// 公海保存
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="_action"></param>
        /// <param name="JsonData"></param>
        /// <param name="FID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        private string SaveSea(int FBillID, string _action, string JsonData, int FID, int FUserID)
        {
            JObject obj = (JObject)JsonConvert.DeserializeObject(JsonData);
            Dictionary<object[], SqlParameter[]> keyValuePairs = new Dictionary<object[], SqlParameter[]>();
            //敏感词过滤
            ApiResult result = TextSecCheck(obj["number"] + obj["name"].ToString());
            // Only the number and name are checked for sensitive words. A missing "name" key
            // throws at the ToString call above.
            if (result.Code != "ok")
            {
                return result.Result.ToString();
            }
            #region 判重
            //公海名称判重
            string msg = SeaDuplicateNameJudge(obj["name"].ToString(), FBillID);
            // A duplicate sea name blocks only a new record. On edit the duplicate-check result is
            // ignored.
            if (msg != "OK" && _action == "新增")
            {
                return msg;
            }
            #endregion
            #region 保存
            string tableMain = "";
            string tableSeaManage = "";
            string tableSeaLeaguer = "";
            // Each sea type has its own main table, manager table and member table. These names
            // are concatenated into every statement below.
            if (FBillID == (int)EnumBillKey.CRM_SaleLeadSea)
            {
                tableMain = "crm_SaleLeadSea";
                tableSeaManage = "crm_SaleLeadSeaManageUser";
                tableSeaLeaguer = "crm_SaleLeadSeaLeaguerUser";
            }
            else if (FBillID == (int)EnumBillKey.CRM_CustomerSea)
            {
                tableMain = "crm_CustomerSea";
                tableSeaManage = "crm_CustomerSeaManageUser";
                tableSeaLeaguer = "crm_CustomerSeaLeaguerUser";
            }
            string sqlMain = "";
            if (_action == "新增")
            {
                // The insert returns SCOPE_IDENTITY, and the update ends with "select FID". Both
                // branches therefore give the record key as the single result that is checked
                // later.
                sqlMain = "insert into " + tableMain + "(FNumber,FName,FToUser,FBillerID,FBillerDate,FGoAndGetRule,FGetRule,FMax,FClearRule1,FClearRule2,FReturnRule1,FReturnRule2,FReturnRule3,FTransferRule,FParentID) values(@Number,@Name,@User,@User,getdate()," +
                     "@FGoAndGetRule,@FGetRule,@FMax,@FClearRule1,@FClearRule2,@FReturnRule1,@FReturnRule2,@FReturnRule3,@FTransferRule,@FParentID);\r\n                    SELECT SCOPE_IDENTITY()" + Environment.NewLine;
            }
            else if (_action == "修改")
            {
                sqlMain = "update " + tableMain + " set FNumber=@Number,FName=@Name,FModifierID=@User,FModifierDate=getdate()," +
                    "FGoAndGetRule=@FGoAndGetRule,FGetRule=@FGetRule,FMax=@FMax,FClearRule1=@FClearRule1,FClearRule2=@FClearRule2,FReturnRule1=@FReturnRule1,FReturnRule2=@FReturnRule2,FReturnRule3=@FReturnRule3,FTransferRule=@FTransferRule,FParentID=@FParentID" +
                    " where FID=" + FID + ";select " + FID + Environment.NewLine;
            }
            else
            {
                return "参数异常";
            }
            // Maps form values to columns. Checkbox rules are 1 only when their value is "on".
            // Blank FMax and return-rule values become 0. FGetRule stores "0" or else the
            // FGetRuleDay value, so FGetRule "1" with FGetRuleDay "7" stores "7". A missing or
            // blank FParentID becomes "0".
            SqlParameter[] parameters = new SqlParameter[] {
                    new SqlParameter("@Number",(obj["number"].ToString()!=""?(object)obj["number"].ToString():DBNull.Value)),
                    new SqlParameter("@Name",(obj["name"].ToString()!=""?(object)obj["name"].ToString(): DBNull.Value)),
                    new SqlParameter("@FGoAndGetRule",obj["FGoAndGetRule"].ToString()=="0"?0:1),
                    new SqlParameter("@FGetRule",obj["FGetRule"].ToString()=="0"?"0":obj["FGetRuleDay"].ToString()),
                    new SqlParameter("@FMax",obj["FMax"].ToString()==""?0:Convert.ToInt32(obj["FMax"].ToString())),
                    new SqlParameter("@FClearRule1",obj["FClearRule1"].ToString()=="on"?1:0),
                    new SqlParameter("@FClearRule2",obj["FClearRule2"].ToString()=="on"?1:0),
                    new SqlParameter("@FReturnRule1",obj["FReturnRule1"].ToString()==""?0:Convert.ToInt32( obj["FReturnRule1"].ToString())),
                    new SqlParameter("@FReturnRule2",obj["FReturnRule2"].ToString()==""?0:Convert.ToInt32(obj["FReturnRule2"].ToString())),
                    new SqlParameter("@FReturnRule3",obj["FReturnRule3"]==null?0:(obj["FReturnRule3"].ToString()==""?0:Convert.ToInt32(obj["FReturnRule3"].ToString()))),
                    new SqlParameter("@FTransferRule",obj["FTransferRule"].ToString()=="on"?1:0),
                    new SqlParameter("@FParentID",obj["FParentID"]==null?"0":(obj["FParentID"].ToString()==""?"0":obj["FParentID"].ToString())),
                    new SqlParameter("@User", FUserID),
                    new SqlParameter("@Sea",FID)
            };
            // Managers and members are fully replaced on every save. Both delete statements are
            // queued before the inserts, so an edit never keeps old members.
            string deleteManageUser = "delete " + tableSeaManage + " where FID={0}";//保存之前先删除相应的成员信息
            keyValuePairs.Add(new object[] { Guid.NewGuid(), deleteManageUser }, null);
            string deleteLeaguerUser = "delete " + tableSeaLeaguer + " where FID={0}";//保存之前先删除相应的成员信息
            keyValuePairs.Add(new object[] { Guid.NewGuid(), deleteLeaguerUser }, null);
            string sqlManageUser = "";
            List<SqlParameter> parametersManageUser = new List<SqlParameter>();
            // "3,8" produces two rows, @FUserID0="3" and @FUserID1="8". Split always gives at
            // least one element, so one insert is always queued.
            string[] manageUsers = (obj["ManageUser"]).ToString().Split(',');
            for (int i = 0; i < manageUsers.Length; i++)
            {
                if (sqlManageUser == "")
                {
                    sqlManageUser = "select {0},@FUserID" + i + Environment.NewLine;
                }
                else
                {
                    sqlManageUser += "union all select {0},@FUserID" + i + Environment.NewLine;
                }
                parametersManageUser.Add(new SqlParameter("@FUserID" + i, manageUsers[i]));
            }
            if (sqlManageUser != "")
            {
                string sql = "insert into " + tableSeaManage + "(FID,FUserID)" + sqlManageUser;
                keyValuePairs.Add(new object[] { Guid.NewGuid(), sql }, parametersManageUser.ToArray());
            }
            string sqlLeaguerUser = "";
            List<SqlParameter> parametersLeaguerUser = new List<SqlParameter>();
            // The member list reuses the names @FUserID0 and onward. It gets its own statement and
            // parameter array, separate from the manager insert.
            string[] leaguerUsers = (obj["LeaguerUser"]).ToString().Split(',');
            for (int i = 0; i < leaguerUsers.Length; i++)
            {
                if (sqlLeaguerUser == "")
                {
                    sqlLeaguerUser = "select {0},@FUserID" + i + Environment.NewLine;
                }
                else
                {
                    sqlLeaguerUser += "union all select {0},@FUserID" + i + Environment.NewLine;
                }
                parametersLeaguerUser.Add(new SqlParameter("@FUserID" + i, leaguerUsers[i]));
            }
            if (sqlLeaguerUser != "")
            {
                string sql = "insert into " + tableSeaLeaguer + "(FID,FUserID)" + sqlLeaguerUser;
                keyValuePairs.Add(new object[] { Guid.NewGuid(), sql }, parametersLeaguerUser.ToArray());
            }
            // Runs the insert or update and all member statements through ActionSaveData in one
            // call.
            object key = sqlHelper.ActionSaveData(sqlMain, parameters, keyValuePairs);
            #endregion
            try
            {
                // A key above zero is logged and reported as "OK". A non-numeric result throws in
                // Convert.ToInt32 and is returned as text by the catch.
                if (Convert.ToInt32(key) > 0)
                {
                    OperationLog(FBillID, key.ToString(), FUserID, _action);
                    return "OK";
                }
                else
                {
                    return "新增失败";
                }
            }
            catch (Exception e)
            {
                return key.ToString();
            }
        }

        #endregion
    }
}
