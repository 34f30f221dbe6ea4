/*
 * Serves a CRM business layer: it caches company registration details in crm_BusinessInformation,
 * checks sales leads and turns them into customer contacts, saves per-user filter settings, and
 * passes report parameters to stored procedures. Every query goes through sqlHelper. Methods that
 * build SQL from Table or TeamTable call SetBillTableName first, so those names are set for the
 * bill being handled. SaleToContact expects what CheckedChangeSale checks for before it returns
 * "IsContact": all selected leads share one company name, and a customer with that name exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DorveLio.Common;
using DorveLio.Module;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// 获得客户的工商信息
        /// </summary>
        /// <param name="FUserID">用户ID</param>
        /// <param name="FBillID">单据ID(是否是申请单)</param>
        /// <param name="FCustName">客户名称</param>
        /// <param name="FObjectID">对象ID(申请客户ID)</param>
        /// <param name="FBusinessID"></param>
        public DataTable GetSystemBusinessData(string FUserID, string FCustName, string FObjectID, string FBusinessID,int FBillID)
        {
            // Runs before the Table update statements below are built, because they splice Table
            // into the SQL text.
            SetBillTableName(FBillID);
            // An empty or null ID becomes "0", so the parameter always has a value. When no cached
            // row has FID 0, the lookup falls through to the search by customer name.
            if (FBusinessID == null || FBusinessID == "")
            {
                FBusinessID = "0";
            }
            string sql = @"select top 1 FID,FName [name],FNumber [id],FEstablishDate [start_date],FLegalPerson [oper_name],FRegNo [reg_no],FCreditNo [credit_no] from crm_BusinessInformation where FID=@FID";
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@FID", FBusinessID) };
            DataTable dt = sqlHelper.ExecuteQuery(sql, parameters, CommandType.Text);
            // Lookup order is the stored business ID, then an exact name match in the cache, then
            // the external query through GetBusinessData. Each later step runs only when the step
            // before it returned no rows.
            if (dt.Rows.Count<1)
            {
                string sql1 = @"select top 1 FID,FName [name],FNumber [id],FEstablishDate [start_date],FLegalPerson [oper_name],FRegNo [reg_no],FCreditNo [credit_no] from crm_BusinessInformation where FName=@FName";
                SqlParameter[] parameters1 = new SqlParameter[] { new SqlParameter("@FName", FCustName) };
                dt = sqlHelper.ExecuteQuery(sql1, parameters1, CommandType.Text);
                if (dt.Rows.Count < 1)
                {
                    // Only reached when neither cached lookup found a row. A non-"ok" code leaves
                    // dt as the empty result of the name lookup.
                    ApiResult apiResult = GetBusinessData(FUserID, FCustName);
                    if (apiResult.Code == "ok")
                    {
                        // Any exception while parsing the JSON or saving the row is swallowed. dt
                        // then stays as the empty name-lookup result.
                        try
                        {
                            JObject o = (JObject)JsonConvert.DeserializeObject(apiResult.Result.ToString());
                            // The response must have data.num and data.items. When num is 0,
                            // nothing is saved and the empty table is returned.
                            if (Convert.ToInt32(o["data"]["num"].ToString()) > 0)
                            {
                                JArray jArray = (JArray)JsonConvert.DeserializeObject(o["data"]["items"].ToString());
                                int position = -1;
                                // There is no break, so the last item whose name equals FCustName
                                // wins. For items named [A, B, A] and FCustName A, position ends
                                // at 2.
                                for (int i = 0; i < jArray.Count; i++)
                                {
                                    if (jArray[i]["name"].ToString() == FCustName)
                                    {
                                        position = i;
                                    }
                                }
                                // The external result is stored only on an exact name match. Near
                                // matches are ignored.
                                if (position != -1)
                                {
                                    Dictionary<object[], SqlParameter[]> sqlMap1 = new Dictionary<object[], SqlParameter[]>();
                                    // The insert returns the new identity through SCOPE_IDENTITY,
                                    // so the caller gets the new business record ID.
                                    string sql5 = @"
                                    insert into crm_BusinessInformation(FName,FNumber,FEstablishDate,FLegalPerson,FRegNo,FCreditNo,FRecordTime)
                                    values(@FName,@FNumber,@FEstablishDate,@FLegalPerson,@FRegNo,@FCreditNo,GETDATE());
                                    SELECT SCOPE_IDENTITY();
                                    ";
                                    SqlParameter[] parameters5 = new SqlParameter[] { new SqlParameter("@FName", jArray[position]["name"].ToString()),
                                        new SqlParameter("@FNumber", jArray[position]["id"].ToString()),
                                        new SqlParameter("@FEstablishDate", jArray[position]["start_date"].ToString()),
                                        new SqlParameter("@FLegalPerson", jArray[position]["oper_name"].ToString()),
                                        new SqlParameter("@FRegNo", jArray[position]["reg_no"].ToString()),
                                        new SqlParameter("@FCreditNo", jArray[position]["credit_no"].ToString()),
                                    };
                                    // The update that links the applying object keeps a {0}
                                    // placeholder in place of the business ID rather than a
                                    // parameter. It is handed to ActionSaveData together with the
                                    // insert.
                                    sqlMap1.Add(new object[] { Guid.NewGuid(), "update " + Table + " set FBusinessID={0} where FID=@FID" }, new SqlParameter[] { new SqlParameter("@FID", FObjectID) });
                                    object FBusiness = sqlHelper.ActionSaveData(sql5, parameters5, sqlMap1);
                                    // The table is re-read by the new ID only when the returned
                                    // value is a positive number. Otherwise dt stays empty.
                                    if (Convert.ToInt64(FBusiness)> 0)
                                    {
                                        parameters = new SqlParameter[] { new SqlParameter("@FID", FBusiness) };
                                        dt = sqlHelper.ExecuteQuery(sql, parameters, CommandType.Text);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                }
                else
                {
                    // A cached row was found by name, so the object is linked to that existing
                    // record instead of querying outside again.
                    string usql = @"update " + Table + " set FBusinessID=@FBusinessID where FID=@FID";
                    sqlHelper.ExecuteNonQuery(usql, new SqlParameter[] { new SqlParameter("@FID", FObjectID), new SqlParameter("@FBusinessID", dt.Rows[0]["FID"]) },CommandType.Text);
                }
            }
            // The table has at most one row, with columns aliased to the external field names
            // (name, id, start_date, oper_name, reg_no, credit_no), so cached and freshly saved
            // data look the same to callers.
            return dt;
        }


        /// <summary>
        /// 接收企查查返回的工商信息并自动保存
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="BusinessData"></param>
        /// <param name="FBillID"></param>
        public DataTable InsterBusiness(string FID, string BusinessData, int FBillID)
        {
            // Must run before the linking update below, which concatenates Table.
            SetBillTableName(FBillID);
            // BusinessData must be a JSON object with all six keys used below. A missing key makes
            // ToString throw before anything is saved.
            JObject o = (JObject)JsonConvert.DeserializeObject(BusinessData);
            string sql = @"
            insert into crm_BusinessInformation(FName,FNumber,FEstablishDate,FLegalPerson,FRegNo,FCreditNo,FRecordTime)
            values(@FName,@FNumber,@FEstablishDate,@FLegalPerson,@FRegNo,@FCreditNo,GETDATE());
            SELECT SCOPE_IDENTITY();
            ";
            // The values are stored as strings exactly as received, including the establishment
            // date.
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@FName", o["name"].ToString()),
                        new SqlParameter("@FNumber", o["id"].ToString()),
                        new SqlParameter("@FEstablishDate", o["start_date"].ToString()),
                        new SqlParameter("@FLegalPerson", o["oper_name"].ToString()),
                        new SqlParameter("@FRegNo", o["reg_no"].ToString()),
                        new SqlParameter("@FCreditNo", o["credit_no"].ToString()),
                    };
            Dictionary<object[], SqlParameter[]> sqlMap = new Dictionary<object[], SqlParameter[]>();
            // Links record FID to the new business row in the same save call, the same way as in
            // GetSystemBusinessData.
            sqlMap.Add(new object[] { Guid.NewGuid(), "update " + Table + " set FBusinessID={0} where FID=@FID" }, new SqlParameter[] { new SqlParameter("@FID", FID) });
            object FBusiness = sqlHelper.ActionSaveData(sql, parameters, sqlMap);
            // When FBusiness cannot be converted to a number, or the read fails, an empty
            // DataTable is returned instead of throwing.
            try
            {
                // The ID comes through Convert.ToInt64, so only a number is spliced into the text.
                // The column aliases match GetSystemBusinessData.
                string sql1 = @"select top 1 FID,FName [name],FNumber [id],FEstablishDate [start_date],FLegalPerson [oper_name],FRegNo [reg_no],FCreditNo [credit_no] from crm_BusinessInformation where FID=" + Convert.ToInt64(FBusiness);
                return sqlHelper.ExecuteQuery(sql1, CommandType.Text);
            }
            catch (Exception)
            {
                return new DataTable();
            }
            
        }
        //记录查询工商信息
        private void RecordQueryBusinessCount(string FUserID,string Search,bool Success,string Reason)
        {
            // Every error is swallowed, so a failed log write never interrupts the caller.
            try
            {
                string sql = @"
                insert into crm_BusinessInterfaceCall(FUserID,FSearch,FSuccess,FReason,FRecordTime)
                values(@FUserID,@FSearch,@FSuccess,@FReason,GETDATE())
                ";
                // A null Reason is stored as "查询成功", so successful calls need not pass one.
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@FUserID", FUserID),
                        new SqlParameter("@FSearch", Search),
                        new SqlParameter("@FSuccess", Success),
                        new SqlParameter("@FReason", Reason==null?"查询成功": Reason)
                    };
                sqlHelper.ExecuteNonQuery(sql, parameters, CommandType.Text);
            }
            catch 
            {
                
            }
        }

        /// <summary>
        /// 获得销售转换数据
        /// </summary>
        /// <param name="FID"></param>
        /// <returns></returns>
        public DataSet GetChangeSaleData(string FID)
        {
            // The ID list goes through SanitizeIdList before being spliced into IN. Each row gets
            // a constant IsChange column of 1.
            string sql = @"select *,1 [IsChange] from view_crm_SaleLead where FID in (" + SanitizeIdList(FID) + ")";
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }

        /// <summary>
        /// 判断销售线索数据
        /// </summary>
        /// <param name="FID"></param>
        /// <returns></returns>
        public string CheckedChangeSale(string FID) {
            // Only the empty string is caught here. A null FID passes on and SanitizeIdList turns
            // it into "0", which matches no lead.
            if (FID == "")
            {
                return "数据异常，请重新选择";
            }
            FID = SanitizeIdList(FID);
            // The batch returns four result sets in this order: distinct company names, banned
            // leads, already converted leads, and customers whose name equals a selected lead's
            // company. The checks below index them 0 to 3.
            string sql = @"
            --查询公司
            select FCompanyName from crm_SaleLead where FID in(" + FID + @") group by FCompanyName
            --查询禁用
            select FID from crm_SaleLead where FID in(" + FID + @") and FBan=1 
            --查询是否已转换
            select FID from crm_SaleLead where FID in(" + FID + @") and FCustomerID is not null
            --自动转为联系人判断
            select distinct t1.FID from crm_Customer t1
            left join crm_SaleLead t2 on t1.FName=t2.FCompanyName
            where t2.FID in(" + FID + @")
            ";
            DataSet ds = sqlHelper.GetDataSet(sql, null, CommandType.Text);
            // The company check comes first. A selection spanning two companies is reported even
            // if some of its leads are also banned or converted.
            if (ds.Tables[0].Rows.Count>1)
            {
                return "请选择相同公司的销售线索进行统一转换";
            }
            // Two or more banned leads give the "contains voided data" message. Exactly one gives
            // the "data is voided" message.
            if (ds.Tables[1].Rows.Count > 0)
            {
                if (ds.Tables[1].Rows.Count >1)
                {
                    return "包含已作废数据，操作失败！";
                }
                return "数据已作废，不允许业务操作！";
            }
            // A lead counts as converted once FCustomerID is set, which SaleToContact does. The
            // message depends on whether one or several leads are converted.
            if (ds.Tables[2].Rows.Count > 0)
            {
                if (ds.Tables[2].Rows.Count >1)
                {
                    return "含有被已转换线索，请重新选择";
                }
                return "线索已转换，不允许再次转换！";
            }
            // "IsContact" means a matching customer exists, so the leads can be attached to it as
            // contacts. For three leads of one company, none banned or converted, with that
            // company already a customer, the result is "IsContact".
            if (ds.Tables[3].Rows.Count > 0)
            {
                return "IsContact";
            }
            return "OK";
        }

        /// <summary>
        /// 销售线索转客户联系人
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public string SaleToContact(string FID, string FUserID)
        {
            // Sanitizing an already sanitized list leaves it unchanged, so callers may pass either
            // form.
            FID = SanitizeIdList(FID);
            Dictionary<object[], SqlParameter[]> sqlMap = new Dictionary<object[], SqlParameter[]>();
            // At least one lead row is required, because Rows[0] is read next.
            DataTable dt = GetChangeSaleData(FID).Tables[0];
            string sql = "select FID,FDeptID,FToDeptID,FCompanyID,FToUser from crm_Customer where FName=@FName";
            // Only the first lead's company name is used, which assumes the leads share one
            // company as CheckedChangeSale requires. A customer with that name must exist, because
            // ds.Rows[0] is read for every contact.
            DataTable ds = sqlHelper.ExecuteQuery(sql, new SqlParameter[] { new SqlParameter("@FName", dt.Rows[0]["FCompanyName"]?.ToString() ?? "") }, CommandType.Text);
            foreach (DataRow row in dt.Rows)
            {   
                // Each lead gets its own statement. It inserts the contact, captures the new ID in
                // @FContactID and writes a transformation log row with bill ID 54 pointing at that
                // contact.
                string sql1 = @"
                declare @FContactID int;
                insert into crm_CustContact(FGetTime,FToDeptID,FDeptID,FCompanyID,FID,FName,FSex,FAuxiliaryDeptID,FPost,FNote,FMobilePhone,FPhone,FEmail,FAddress,FPostalCode,FToUser,FBillerID,FBillerDate,FSaleForm,FSaleLeadID) 
                select GETDATE(),@FToDeptID,@FDeptID,@FCompanyID,@Customer,@FName,@Sex,@AuxiliaryDept,@Post,@Node,@Mobile,@Phone,@Email,@Address,@PostalCode,@UserID,@FBillerID,getdate(),@FSaleForm,@FSaleLeadID;
                SELECT @FContactID=SCOPE_IDENTITY();
                --联系人转换日志
                insert into crm_TransformationLog(FSaleLeadID,FBillID,FObjID,FUserID,FNote,FDate) 
                values(@FSaleLeadID,54,@FContactID,@FBillerID,@Node,getdate())
                ";
                // The department, company and owner (FToUser) come from the first matching
                // customer, so all new contacts share them.
                SqlParameter[] parameters1 = new SqlParameter[] { new SqlParameter("@FDeptID", SqlNull(ds.Rows[0]["FDeptID"])),
                    new SqlParameter("@FToDeptID", SqlNull(ds.Rows[0]["FToDeptID"])),
                    new SqlParameter("@FCompanyID", SqlNull(ds.Rows[0]["FCompanyID"])),
                    new SqlParameter("@Customer",ds.Rows[0]["FID"].ToString()),
                    new SqlParameter("@FName", row["FName"].ToString()),
                    new SqlParameter("@Sex", row["FSex"]==null? (object)DBNull.Value: (row["FSex"].ToString()=="" ?(object)DBNull.Value: row["FSex"].ToString())),
                    new SqlParameter("@AuxiliaryDept", row["FAuxiliaryDeptID"]==null?(object)DBNull.Value: (row["FAuxiliaryDeptID"].ToString()=="" ? (object)DBNull.Value:row["FAuxiliaryDeptID"].ToString())),
                    new SqlParameter("@Node", "销售线索【"+row["FName"].ToString()+"】转换"),
                    new SqlParameter("@Mobile", row["FMobilePhone"]==null?(object)DBNull.Value:(row["FMobilePhone"].ToString()=="" ?(object)DBNull.Value: row["FMobilePhone"].ToString())),
                    new SqlParameter("@Phone", row["FPhone"]==null?(object)DBNull.Value:(row["FPhone"].ToString()=="" ? (object)DBNull.Value:row["FPhone"].ToString())),
                    new SqlParameter("@Email", row["FEmail"]==null?(object)DBNull.Value:(row["FEmail"].ToString()=="" ? (object)DBNull.Value:row["FEmail"].ToString())),
                    new SqlParameter("@Address", row["FAddress"]==null?(object)DBNull.Value:(row["FAddress"].ToString()=="" ? (object)DBNull.Value:row["FAddress"].ToString())),
                    new SqlParameter("@PostalCode", row["FPostalCode"]==null?(object)DBNull.Value:(row["FPostalCode"].ToString()=="" ? (object)DBNull.Value:row["FPostalCode"].ToString())),
                    new SqlParameter("@UserID", ds.Rows[0]["FToUser"].ToString()),
                    new SqlParameter("@FBillerID", FUserID),
                    new SqlParameter("@Post",row["FPost"]==null?(object)DBNull.Value:(row["FPost"].ToString()=="" ? (object)DBNull.Value:row["FPost"].ToString())),
                    new SqlParameter("@FSaleForm",row["FForm"]==null?(object)DBNull.Value:(row["FForm"].ToString()=="" ?(object)DBNull.Value: row["FForm"].ToString())),
                    new SqlParameter("@FSaleLeadID",row["FID"].ToString())
                    
                
                };
                sqlMap.Add(new object[] { Guid.NewGuid(), sql1 }, parameters1);
            }
            // One final statement marks every selected lead as converted to the customer. The FID
            // list is already sanitized and the customer ID comes from the database.
            sqlMap.Add(new object[] { Guid.NewGuid(), "update crm_SaleLead set FCustomerID="+ds.Rows[0]["FID"].ToString()+" where FID in(" + FID + ")" }, null);
            // All queued statements are passed to ExecuteSqlTranParas together. Its result string
            // is returned to the caller unchanged.
            var result = sqlHelper.ExecuteSqlTranParas(sqlMap);
            // The operation logs below are written only when the transaction result is "OK".
            if (result=="OK")
            {
                //销售线索操作日志
                foreach (DataRow row in dt.Rows)
                {
                    OperationLog((int)EnumBillKey.CRM_SaleLead, row["FID"].ToString(), Convert.ToInt32(FUserID), "转换");
                    System.Threading.Thread.Sleep(50);
                    // Each contact is found again by its FSaleLeadID and its FEntryID is used for
                    // the contact's operation log. If several contacts share that lead ID, only
                    // the first row returned is used.
                    OperationLog((int)EnumBillKey.CRM_CustContact, sqlHelper.ExecuteScalar("select top 1 FEntryID from crm_CustContact where FSaleLeadID='"+ row["FID"].ToString() + "' ", null).ToString(), Convert.ToInt32(FUserID), "销售线索【" + row["FName"].ToString() + "】转换");

                }
            }
            return result;
        }

        /// <summary>
        /// 只保留数字ID
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static string SanitizeIdList(string ids)
        {
            // Null or empty input gives "0", so an IN list built from it is never empty.
            if (string.IsNullOrEmpty(ids))
            {
                return "0";
            }
            // Each comma-separated part is stripped of spaces and single quotes, and any part that
            // fails to parse as a long is dropped. For example, "12, '34',abc" becomes "12,34".
            // Input with no numeric part becomes "0".
            List<string> parts = ids.Split(',')
                .Select(p => p.Trim(' ', '\''))
                .Where(p => { long value; return long.TryParse(p, out value); })
                .ToList();
            return parts.Count == 0 ? "0" : string.Join(",", parts);
        }

        /// <summary>
        /// 最近一次登陆时间
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public DataTable RecentLogin(string FUserID)
        {
            // The row with the highest FID for the user is taken as the most recent login. A user
            // with no logins gets an empty table.
            string sql = "select top 1 * from crm_LoginLog where FUserID=@FUserID order by FID desc";
            SqlParameter[] pms = new SqlParameter[] {
                new SqlParameter("@FUserID",FUserID)
            };
            return sqlHelper.ExecuteQuery(sql, pms, CommandType.Text);
            
        }
        /// <summary>
        /// 线索来源转换分析报表
        /// </summary>
        /// <param name="BeginDate">开始时间</param>
        /// <param name="EndDate">结束时间</param>
        /// <param name="FFroms">来源（选填）</param>
        /// <returns></returns>
        public DataSet ClueSourceConversionAnalysisReport(string BeginDate, string EndDate, string FFroms)
        {
            // A null source filter becomes an empty string, so the procedure always gets a value.
            FFroms = FFroms == null ? "" : FFroms.Trim();
            // Appending the end-of-day time makes a date-only end value cover the whole final day.
            EndDate += " 23:59:59";
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@BeginDate",BeginDate),
                new SqlParameter("@EndDate",EndDate),
                new SqlParameter("@FFroms",FFroms),
            };
            return sqlHelper.GetDataSet("SP_ClueSourceConversionAnalysisReport", parameters, CommandType.StoredProcedure);
        }

        /// <summary>
        /// 获得用户过滤项
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FBillID"></param>
        /// <returns></returns>
        public DataTable GetFilterProgramme(string FUserID, string FBillID)
        {
            // Returns the saved filter rows for this user and bill. SaveFilterProgramme keeps
            // these to one row.
            string sql = "select * from crm_FilterProgramme where FUserID=@FUserID and FBillID=@FBillID";
            SqlParameter[] pms = new SqlParameter[]{
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@FBillID",FBillID)
            };
            return sqlHelper.ExecuteQuery(sql, pms, CommandType.Text);
        }

        /// <summary>
        /// 保存过滤项
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FBillID"></param>
        /// <param name="FFilterJson"></param>
        public void SaveFilterProgramme(string FUserID, string FBillID, string FFilterJson)
        {
            Dictionary<object[], SqlParameter[]> sqlMap = new Dictionary<object[], SqlParameter[]>();
            // The delete is queued ahead of the insert, so each user has a single filter per bill
            // that gets replaced rather than added to.
            string sql = "delete from crm_FilterProgramme where FUserID=@FUserID and FBillID=@FBillID";
            SqlParameter[] pms = new SqlParameter[]{
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@FBillID",FBillID)
            };
            sqlMap.Add(new object[] { Guid.NewGuid(), sql }, pms);

            sql = "insert into crm_FilterProgramme(FBillID,FUserID,FFilterJson) values(@FBillID,@FUserID,@FFilterJson)";
            pms = new SqlParameter[]{
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@FBillID",FBillID),
                new SqlParameter("@FFilterJson",FFilterJson)
            };
            sqlMap.Add(new object[] { Guid.NewGuid(), sql }, pms);
            // The result string of the batch is not checked, so a failed save is not reported to
            // the caller.
            sqlHelper.ExecuteSqlTranParas(sqlMap);
        }

        /// <summary>
        /// 客户商机变更
        /// </summary>
        /// <param name="FCustID"></param>
        /// <param name="FUserID"></param>
        /// <param name="FBusinessOpportunityID"></param>
        /// <param name="FBusinessOpportunityContactID"></param>
        /// <returns></returns>
        public string UpdateCustomerOpportunity(string FCustID,string FUserID,string FBusinessOpportunityID,string FBusinessOpportunityContactID)
        {
            string sql = @"
            update crm_Customer set FBusinessOpportunityID=@FBusinessOpportunityID,FBusinessOpportunityContactID=@FBusinessOpportunityContactID where FID=@FCustID
            ";
            SqlParameter[] pms = new SqlParameter[]{
                new SqlParameter("@FCustID",FCustID),
                new SqlParameter("@FBusinessOpportunityID",FBusinessOpportunityID),
                new SqlParameter("@FBusinessOpportunityContactID",SqlNull(FBusinessOpportunityContactID)),
            };
            // Zero affected rows means no customer has FCustID. Nothing is logged in that case and
            // "Fail" is returned.
            int rel = sqlHelper.ExecuteNonQuery(sql, pms, CommandType.Text);
            if (rel>0)
            {
                // FUserID must be numeric, but it is only converted when a row was updated.
                OperationLog((int)EnumBillKey.CRM_Customer, FCustID, Convert.ToInt32(FUserID), "变更商机");
            }
            if (rel<=0)
            {
                return "Fail";
            }
            return "OK";
        }

        /// <summary>
        /// 客户动态报表
        /// </summary>
        /// <param name="BeginDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="FilterID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public DataSet AddCustDynamicReport(string BeginDate, string EndDate, string FilterID,string FUserID)
        {
            // A null filter ID becomes an empty string before it is passed on.
            FilterID = FilterID == null ? "" : FilterID.Trim();
            // Same rule as the lead source report: a date-only end value covers the whole day.
            EndDate += " 23:59:59";
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@BeginDate",BeginDate),
                new SqlParameter("@EndDate",EndDate),
                new SqlParameter("@FilterID",FilterID),
            };
            return sqlHelper.GetDataSet("SP_AddCustDynamicReport", parameters, CommandType.StoredProcedure);
        }

        /// <summary>
        /// 获得所有部门数据
        /// </summary>
        /// <returns></returns>
        public DataSet GetAllDeptData()
        {
            // Each department is paired with the root node (FParentID 0) that has the same
            // FCreateOrgID, which gives its company ID and name. Every row gets a constant
            // disabled value of 0.
            string sql = @"
            select t1.FID id,t1.FParentID parentid,t1.FName title,t2.FID companyid,t2.FName companyname,t1.FIsADDept,0 [disabled] 
            from crm_OrgStructure t1
            inner join crm_OrgStructure t2 on t1.FCreateOrgID=t2.FCreateOrgID and t2.FParentID=0      
            ";
            return sqlHelper.GetDataSet(sql,null,CommandType.Text);   
        }
        
        /// <summary>
        /// 经销商销售汇总统计报表
        /// </summary>
        /// <param name="FEmailOrgID"></param>
        /// <param name="FAreaTypeFiled"></param> 
        /// <param name="FCustomer"></param>
        /// <param name="FSalesperson"></param>
        /// <param name="FYear"></param>
        /// <param name="FUserID"></param>
        /// <param name="DateFiled"></param>
        /// <returns></returns>
        public DataSet DistributorSalesSummary(string FEmailOrgID, string FAreaTypeFiled, string FCustomer, string FSalesperson, string FYear, int FUserID, string DateFiled= "FDate")
        {
            // Null text filters become empty strings and the rest are trimmed. FYear and DateFiled
            // are passed through as received.
            FCustomer = FCustomer == null ? "" : FCustomer.Trim();
            FSalesperson = FSalesperson == null ? "" : FSalesperson.Trim();
            FEmailOrgID = FEmailOrgID == null ? "" : FEmailOrgID.Trim();

            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@FEmailOrgID",FEmailOrgID),
                new SqlParameter("@FCustomer",FCustomer),
                new SqlParameter("@FSalesperson",FSalesperson),
                new SqlParameter("@FYear",FYear),
                new SqlParameter("@DateFiled",DateFiled),
            };
            // Runs as a text EXEC with positional parameters, so the argument order here must
            // match the procedure's parameter order.
            return sqlHelper.GetDataSet("exec SP_DistributorSalesSummary @FUserID,@FEmailOrgID,@FCustomer,@FSalesperson,@FYear,@DateFiled", parameters, CommandType.Text);
        }

        /// <summary>
        /// 经销商销售汇总筛选项
        /// </summary>
        /// <returns></returns>
        public DataSet DistributorSalesSummaryFilter()
        {
            // Only the distinct-area query runs. Because of the left join, an area ID with no
            // match in t_SubMessage yields a row with null id and name.
            string sql = @"
            /*select FProvinceRecord id, FProvinceRecord name from t_SEOrder 
            group by FProvinceRecord 
            having FProvinceRecord is not null 
            order by FProvinceRecord

            select FCityRecord id, FCityRecord name from t_SEOrder 
            group by FCityRecord 
            having FCityRecord is not null
            order by FCityRecord*/

			select distinct t2.FID id,t2.FName name from t_CustNumberAndArea t1
			left join t_SubMessage t2 on t1.FAreaID=t2.FID
            ";
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);           
        }
        
        /// <summary>
        /// 获得经营组织部门
        /// </summary>
        /// <returns></returns>
        public DataTable GetOrgData()
        { 
            // Columns are aliased to id and name, the same shape as GetTeamRoleData and
            // DistributorSalesSummaryFilter.
            string sql = @"
            select FID [id],FName [name] from t_OrgGroup
            ";
            return sqlHelper.ExecuteQuery(sql, CommandType.Text);
        }

        /// <summary>
        /// 区域综合销售统计
        /// </summary>
        /// <param name="FEmailOrgID"></param>
        /// <param name="FYear"></param>
        /// <param name="FSeries"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public DataSet NationalSalesStatistics(string FEmailOrgID, string FYear, string FSeries, int FUserID,string DateFiled= "FDate")
        {
            // Only the organization filter is null-checked and trimmed. FYear and FSeries are
            // passed as received.
            FEmailOrgID = FEmailOrgID == null ? "" : FEmailOrgID.Trim();
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@FEmailOrgID",FEmailOrgID),
                new SqlParameter("@FYear",FYear),
                new SqlParameter("@FSeries",FSeries),
                new SqlParameter("@DateFiled",DateFiled),
            };
            return sqlHelper.GetDataSet("SP_NationalSalesStatistics ", parameters, CommandType.StoredProcedure);
        }

        /// <summary>
        /// 获得团队角色数据
        /// </summary>
        /// <returns></returns>
        public DataTable GetTeamRoleData()
        {
            // Returns every team role as id and name. GetOneTeamMember resolves the role name from
            // this same table.
            string sql = @"select FID [id],FName [name] from crm_TeamRole";
            return sqlHelper.ExecuteQuery(sql, CommandType.Text);
        }

        /// <summary>
        /// Reads one member row from the bill's team table, with the user name and role name added.
        /// FBillID must be numeric, or Convert.ToInt32 throws before any query runs.
        /// </summary>
        public DataTable GetOneTeamMember(string FBillID,string FID,string FUserID)
        {
            SetBillTableName(Convert.ToInt32(FBillID));
            // TeamTable is concatenated into the SQL, so SetBillTableName has to run first. The
            // left joins keep the member row even when the user or role is missing; FName or
            // FRoleName is then null.
            string sql = @"select t1.*,t2.FName,t3.FName FRoleName from "+TeamTable+@" t1
			left join t_User t2 on t1.FUserID=t2.FID
			left join crm_TeamRole t3 on t1.FTeamRole=t3.FID
            where t1.FID=@FID and t1.FUserID=@FUserID
            ";
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@FID",FID),
                new SqlParameter("@FUserID",FUserID),
            };
            return sqlHelper.ExecuteQuery(sql, parameters, CommandType.Text);
        }

    }
}
