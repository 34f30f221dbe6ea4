/*
 * Reassigns CRM customers and contacts between owners or sea pools and creates, edits or deletes
 * contacts, returning every outcome as a JSON-serialized ApiResult. Each method first checks the
 * caller's permission, then runs one T-SQL batch through sqlHelper. It reads either the first cell
 * of the batch's result or the affected-row count. A number greater than zero becomes Code "ok".
 * Text returned by the batch, or a failed check, becomes Code "showMessage". ReplaceCustomerToUser
 * chains into ReplacContactToUser and ReplacSaleLeadToUser for records bound to the customer,
 * appending each outcome to a single message.
 */
using System;
using System.Linq;
using DorveLio.Help;
using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SqlClient;
using DorveLio.Module;

namespace DorveLio.BLL
{
    public partial class BLL_CRMApiServer
    {
        #region 转移客户
        /// <summary>
        /// 转移客户
        /// </summary>
        /// <param name="TransferCustomerSea">转入后公海池</param>
        public string TransferCustomer(string CustomerID,int ActionUser,int TransferCustomerSea)
        {
            // CustomerID is spliced straight into the IN (...) lists below, so the whole transfer
            // only runs when TestIsInt accepts it; anything else returns the parameter error.
            if(TestIsInt(CustomerID))
            {
                // Permission on the destination pool is granted when the first cell of any of the
                // three returned tables is the text "true".
                DataSet temp = QueryActionJurisdiction(TransferCustomerSea.ToString(), ActionUser, "客户公海池");
                if (temp.Tables[0].Rows[0][0].ToString() == "true" || temp.Tables[1].Rows[0][0].ToString() == "true" || temp.Tables[2].Rows[0][0].ToString() == "true")
                {
                    // Reads the pools the selected customers currently sit in, so that permission
                    // can also be checked on the source side.
                    string sql1 = "select FToSeaID from crm_Customer where FID in(" + CustomerID + ") ";
                    string FToSeaID = string.Empty;
                    foreach (DataRow item in sqlHelper.ExecuteQuery(sql1, CommandType.Text).Rows)
                    {
                        // Builds a comma-terminated list, e.g. customers in pools 3 and 5 give
                        // "3,5,".
                        FToSeaID += item["FToSeaID"]?.ToString() + ",";
                    }

                    // An empty list means no customer row matched the IDs, so nothing can be
                    // transferred.
                    if (FToSeaID == "")
                        return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
                    // Drops the trailing comma ("3,5," becomes "3,5"); the user must also hold
                    // rights on these source pools, not only on the destination.
                    DataSet temp1 = QueryActionJurisdiction(FToSeaID.Substring(0, FToSeaID.Length - 1), ActionUser, "客户公海池");
                    if (temp1.Tables[0].Rows[0][0].ToString() == "true" || temp1.Tables[1].Rows[0][0].ToString() == "true" || temp1.Tables[2].Rows[0][0].ToString() == "true")
                    { 
                        // Snapshots each customer into #table with its last modify time, source
                        // pool name, the destination pool's FMax (0 is turned into NULL, so the
                        // limit comparison is never true) and how many destination-pool customers
                        // its owner already holds. Any customer modified within the last 5 seconds
                        // rejects the batch with 'TimeLack'. Otherwise, if one more would exceed
                        // FMax (e.g. FMax 10, ReceiveCount 10 gives 11 > 10), the batch returns
                        // the limit message. Only when both checks pass are the customers moved
                        // and their count returned.
                        string sql = @"
declare @TimeLack int;
if object_id('tempdb..#table') is not null Begin 
drop table #table 
End 
select t1.FModifierDate,(select FName from crm_CustomerSea where FID=t1.FToSeaID) FToSeaName,(select nullif(FMax,0) from crm_CustomerSea where FID=@TransferCustomerSea) FMax,(select COUNT(1) from crm_Customer where FToUser=t1.FToUser and FToSeaID=@TransferCustomerSea) ReceiveCount into #table from crm_Customer t1 where FID in(" + CustomerID + @")   

select @TimeLack=COUNT(1) from #table where DATEADD(SECOND,5,FModifierDate)>GETDATE() 
  
if @TimeLack>0  
	select distinct 'TimeLack' ErrorType from #table  --时间不足   
else if((select COUNT(1) from #table where ReceiveCount+1>FMax)>0)   
    select distinct '请检查客户所属负责人在转到公海池负责的客户数量' ErrorType,FToSeaName from #table where ReceiveCount+1>FMax    --数量超出     
else   
begin    
	update crm_Customer set FToSeaID=@TransferCustomerSea,FModifierDate=GETDATE(),FModifierID=@ActionUser where FID in(" + CustomerID + @")  
	select COUNT(1) num from crm_Customer where FID in(" + CustomerID + @") 
end 
 drop table #table 
";
                        // Only the destination pool and the acting user go in as parameters; the
                        // customer list is already part of the SQL text.
                        SqlParameter[] pt = new SqlParameter[]
                        {
                        new SqlParameter ("@ActionUser",ActionUser),
                        new SqlParameter ("@TransferCustomerSea",TransferCustomerSea)
                        };
                        // The first cell holds either the moved-customer count or one of the error
                        // texts from the batch.
                        string result = sqlHelper.GetDataSet(sql, pt, CommandType.Text).Tables[0].Rows[0][0].ToString();
                        // Convert.ToInt32 throws on error text such as 'TimeLack', and the catch
                        // then returns that text as the message.
                        try
                        {
                            return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = (Convert.ToInt32(result) > 0) ? "操作成功" : "操作失败" });
                        }
                        catch (Exception)
                        {
                            return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = result });
                        }
                    }
                    else
                    {
                        return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "您无相关权限" });
                    }
                }
                else
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "您无相关权限" });
                }
            }
            else
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }

        }
        #endregion

        #region 客户模块
        /// <summary>
        /// 新客户更换客户负责人
        /// </summary>
        public string ReplaceCustomerToUser(string CustomerID,int ActionUser,string FToUserID,string IsSaveTeam,string IsContainContact,string IsSaveContactTeam,string IsContainSaleLead,string IsSaveSaleLeadTeam)
        {
            // The permission result is kept because its Result text becomes the prefix of the
            // final combined message.
            ApiResult result=QueryUserActionJurisdictionService(CustomerID, ActionUser, "crm_Customer");
            if(result.Code!="ok")
            {
                return JsonHelper.ToJson(result);
            }


            // A non-null return is an already-serialized rejection from the pool membership and
            // count check, passed back unchanged.
            string result2 = QuerySeaMemberAndCount("crm_Customer", CustomerID,FToUserID);
            if (result2 != null)
            {
                return result2;
            }

            string sql = "";
            // Optionally keeps the acting user on the customer's team with FPower 0, inserting
            // only if they are not already a member.
            if (IsSaveTeam == "true")
            {
                sql = @"   
if((select COUNT(1) from crm_CustomerTeam where FID=@CustomerID and FUserID=@ActionUser )<1)    
    insert into crm_CustomerTeam(FID,FUserID,FPower) values(@CustomerID,@ActionUser,0)  " + Environment.NewLine;
            }

            #region
            // Runs in one transaction. It removes the new owner from the team, because they become
            // the owner. It clears the whole team when the customer's pool has FClearRule1 = 1. It
            // changes the owner only where the current owner is ActionUser, then appends the
            // optional team insert. @Error sums @@ERROR after each step, and any nonzero total
            // rolls back. The final select counts rows now owned by the new owner.
            string sql1 = @"
begin tran 
    delete from crm_CustomerTeam where FID=@CustomerID and FUserID=@FUserID 
    declare @Error int=@@ERROR

    if(select ISNULL(FClearRule1,0) from crm_Customer t1 left join crm_CustomerSea t2 on t1.FToSeaID=t2.FID where t1.FID=@CustomerID)=1 
        delete from crm_CustomerTeam where FID=@CustomerID
    set @Error=@Error+@@ERROR

    update crm_Customer set FToUser = @FUserID,FModifierDate = GETDATE(),FModifierID = @ActionUser,FGetTime=GETDATE() where FID=@CustomerID and FToUser=@ActionUser 
    set @Error=@Error+@@ERROR

    " + sql + @"    
    set @Error=@Error+@@ERROR
     
    select COUNT(1) num from crm_Customer where FID=@CustomerID and FToUser=@FUserID   

if @Error!=0  
	rollback tran 
else   
	commit tran ";
            #endregion

            SqlParameter[] pt = new SqlParameter[]
            {
                new SqlParameter ("@FUserID",FToUserID),
                new SqlParameter ("@ActionUser",ActionUser),
                new SqlParameter ("@CustomerID",CustomerID),
            };
            DataSet ds = sqlHelper.GetDataSet(sql1, pt, CommandType.Text);

            #region 更换绑定联系人及销售线索
            // E.g. a count of 1 appends "客户负责人:更换成功" to whatever text the permission check left in
            // Result.
            result.Result = result.Result?.ToString() +"客户负责人:"+ (Convert.ToInt32(ds.Tables[0].Rows[0][0].ToString()) > 0 ? "更换成功" : "更换失败");

            try
            {
                // Linked contacts and sales leads are only cascaded when the customer's owner
                // actually changed.
                if (Convert.ToInt32(ds.Tables[0].Rows[0][0]) > 0)
                {
                    if (IsContainContact == "true")
                    {
                        string Contact = "";
                        SqlParameter[] ptContact = new SqlParameter[]
                        {
                            new SqlParameter ("@CustomerID",CustomerID)
                        };
                        // Collects the IDs of every contact bound to this customer.
                        DataTable dt = sqlHelper.GetDataSet("select distinct FEntryID from crm_CustContact where FID in(@CustomerID)", ptContact, CommandType.Text).Tables[0];
                        for(int i=0;i<dt.Rows.Count;i++)
                        {
                            Contact += dt.Rows[i][0]?.ToString()+",";
                        }
                        if(Contact.Length>0)
                        {
                            // Each contact is reassigned through ReplacContactToUser with
                            // JudgeJurisdiction false; that method still runs its own permission
                            // check per contact.
                            string[] result1 = Contact.Substring(0,Contact.Length-1).Split(',').Select(id => ReplacContactToUser(id, ActionUser, FToUserID, IsSaveContactTeam, false)).ToArray();
                            // Contacts count as changed only if every returned JSON contains
                            // "操作成功"; the JSON starts with '{', so a match is always at an index
                            // above 0.
                            result.Result = result.Result?.ToString() + "，联系人负责人:" + (result1.All(r => r.IndexOf("操作成功") > 0) ? "更换成功" : "更换失败");

                        }
                        else
                        {
                            result.Result = result.Result?.ToString() + "，联系人负责人:该客户无绑定联系人";
                        }
                        

                    }
                    // The sales lead is read from the customer row's FSaleLead column; a customer
                    // with no row there makes Rows[0] throw, which the catch below reports.
                    if (IsContainSaleLead == "true")
                    {
                        SqlParameter[] ptSaleLead = new SqlParameter[]
                        {
                            new SqlParameter ("@CustomerID",CustomerID)
                        };
                        DataTable dt = sqlHelper.GetDataSet(@"  select distinct FSaleLead from  crm_Customer where FID=@CustomerID  ", ptSaleLead, CommandType.Text).Tables[0];
                        // Null, empty text and DBNull all mean the customer has no bound sales
                        // lead.
                        if (dt.Rows[0][0]!=null&&dt.Rows[0][0].ToString()!=""&&dt.Rows[0][0]!=DBNull.Value)
                        {
                            // Only one sales lead is handled, the value in the customer's
                            // FSaleLead column, passed with JudgeJurisdiction false.
                            string result1 = ReplacSaleLeadToUser(dt.Rows[0][0].ToString(), ActionUser, FToUserID, IsSaveSaleLeadTeam, false);
                            result.Result = result.Result?.ToString() +"，销售线索负责人:"+ (result1.IndexOf("操作成功") > 0 ? "更换成功" : "更换失败");
                        }
                        else
                        {
                            result.Result = result.Result?.ToString() + "，销售线索负责人:该客户无绑定销售线索";
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception in the cascade replaces the whole message with the exception text,
                // even though the customer's owner change was already committed.
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = ex.Message });
            }

            #endregion
            // Code stays whatever the permission check set, "ok" at this point, with the per-step
            // outcomes joined in Result.
            return JsonHelper.ToJson(result);

        }

        #region 操作联系人
        /// <summary>
        /// 对单个联系人进行新增或修改
        /// </summary>
        public string OperationOneContact(string _action,string ContactID,int FUserID,string Data)
        {
            // Data must be a JSON object, or the cast fails; its keys feed the parameters built
            // below.
            JObject temp = (JObject)JsonConvert.DeserializeObject(Data);
            string sql = "";

            // Editing needs permission on the contact; adding ("新增") performs no permission check
            // here, and any other action is rejected.
            if(_action=="修改")
            {
                DataSet dsss = QueryActionJurisdiction(ContactID, FUserID, "联系人");
                if (dsss.Tables[0].Rows[0][0].ToString() == "true" || dsss.Tables[1].Rows[0][0].ToString() == "true" || dsss.Tables[2].Rows[0][0].ToString() == "true")
                {
                    // Sex is stored as an ID looked up from t_Sex by name; the contact is matched
                    // on FEntryID.
                    sql = @" 
        update crm_CustContact set FDeptID=@FDeptID,FCompanyID=@FCompanyID,FID=@Customer,FName=@FName,FSex=(select FID from t_Sex where FName=@Sex),FDeptName=@Dept,FPost=@Post,FNote=@Node,FMobilePhone=@Mobile,FPhone=@Phone,FEmail=@Email,
        FProvince=@Province,FCity=@City,FCounty=@County,FAddress=@Address,FPostalCode=@PostalCode,FModifierID=@UserID,FModifierDate=@Date where FEntryID=@Contact
";
                }
                else
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "您无相关权限" });
                }
            }
            else if(_action=="新增")
            {
                // The creating user becomes both the owner (FToUser) and the biller.
                sql = @"
	    insert into crm_CustContact(FDeptID,FCompanyID,FID,FName,FSex,FDeptName,FPost,FNote,FMobilePhone,FPhone,FEmail,FProvince,FCity,FCounty,FAddress,FPostalCode,FToUser,FBillerID,FBillerDate) values 
	    (@FDeptID,@FCompanyID,@Customer,@FName,(select FID from t_Sex where FName=@Sex),@Dept,@Post,@Node,@Mobile,@Phone,@Email,@Province,@City,@County,@Address,@PostalCode,@UserID,@UserID,@Date) 
"; 

            }
            else
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数错误" });
            }
            // Both statements share this set of 19 parameters; @Contact is only referenced by the
            // update.
            SqlParameter[] pt = new SqlParameter[19];
            // A missing key or an empty string is stored as NULL; other values are passed as text.
            pt[0] = new SqlParameter("@FCompanyID", (temp["FCompanyID"] != null) ? (temp["FCompanyID"].ToString() == "" ? (object)DBNull.Value : temp["FCompanyID"].ToString()) : DBNull.Value);
            pt[1] = new SqlParameter("@FDeptID", (temp["FDeptID"] != null) ? (temp["FDeptID"].ToString() == "" ? (object)DBNull.Value : temp["FDeptID"].ToString()) : DBNull.Value);
            pt[2] = new SqlParameter("@Customer", (temp["customer"] != null) ? (temp["customer"].ToString() == "" ? (object)DBNull.Value : temp["customer"].ToString()) : DBNull.Value);
            pt[3] = new SqlParameter("@FName", (temp["FName"] != null) ? (temp["FName"].ToString() == "" ? (object)DBNull.Value : temp["FName"].ToString()) : DBNull.Value);
            pt[4] = new SqlParameter("@Sex", (temp["FSex"] != null) ? (temp["FSex"].ToString() == "" ? (object)DBNull.Value : temp["FSex"].ToString()) : DBNull.Value);
            pt[5] = new SqlParameter("@Dept", (temp["FDeptName"] != null) ? (temp["FDeptName"].ToString() == "" ? (object)DBNull.Value : temp["FDeptName"].ToString()) : DBNull.Value);
            pt[6] = new SqlParameter("@Post", (temp["FPost"] != null) ? (temp["FPost"].ToString() == "" ? (object)DBNull.Value : temp["FPost"].ToString()) : DBNull.Value);
            pt[7] = new SqlParameter("@Node", (temp["FNote"] != null) ? (temp["FNote"].ToString() == "" ? (object)DBNull.Value : temp["FNote"].ToString()) : DBNull.Value);
            pt[8] = new SqlParameter("@Mobile", (temp["FMobilePhone"] != null) ? (temp["FMobilePhone"].ToString() == "" ? (object)DBNull.Value : temp["FMobilePhone"].ToString()) : DBNull.Value);
            pt[9] = new SqlParameter("@Phone", (temp["FPhone"] != null) ? (temp["FPhone"].ToString() == "" ? (object)DBNull.Value : temp["FPhone"].ToString()) : DBNull.Value);
            pt[10] = new SqlParameter("@Email", (temp["FEmail"] != null) ? (temp["FEmail"].ToString() == "" ? (object)DBNull.Value : temp["FEmail"].ToString()) : DBNull.Value);
            // For province, city and county only the literal text "null" becomes NULL; an empty
            // string is passed through as-is.
            pt[11] = new SqlParameter("@Province", (temp["FProvince"] != null) ? (temp["FProvince"].ToString() == "null" ? (object)DBNull.Value : temp["FProvince"].ToString()) : DBNull.Value);
            pt[12] = new SqlParameter("@City", (temp["FCity"] != null) ? (temp["FCity"].ToString() == "null" ? (object)DBNull.Value : temp["FCity"].ToString()) : DBNull.Value);
            pt[13] = new SqlParameter("@County", (temp["FCounty"] != null) ? (temp["FCounty"].ToString() == "null" ? (object)DBNull.Value : temp["FCounty"].ToString()) : DBNull.Value);
            pt[14] = new SqlParameter("@Address", (temp["FAddress"] != null) ? (temp["FAddress"].ToString() == "" ? (object)DBNull.Value : temp["FAddress"].ToString()) : DBNull.Value);
            pt[15] = new SqlParameter("@PostalCode", (temp["FPostalCode"] != null) ? (temp["FPostalCode"].ToString() == "" ? (object)DBNull.Value : temp["FPostalCode"].ToString()) : DBNull.Value);
            pt[16] = new SqlParameter("@UserID", FUserID);
            // One timestamp serves as the modify date on update and as the biller date on insert.
            pt[17] = new SqlParameter("@Date", DateTime.Now);
            pt[18] = new SqlParameter("@Contact", ContactID);

            // Success is judged by the affected-row count, so an update whose FEntryID matches
            // nothing reports "操作失败".
            return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.ExecuteNonQuery(sql, pt, CommandType.Text) > 0 ? "操作成功" : "操作失败" });
        }
        #endregion

        #region 删除联系人
        /// <summary>
        /// 删除联系人
        /// </summary>
        public string DeleteContact(string ContactID, int FUserID)
        {
            // The caller needs permission on the contact before anything is deleted.
            ApiResult result = QueryUserActionJurisdictionService(ContactID, FUserID, "crm_CustContact");
            if (result.Code != "ok")
            {
                return JsonHelper.ToJson(result);
            }

        
                // Deletes the contact and its team rows in one batch, keyed by the same entry ID.
                string sql = @"
delete from crm_CustContact where FEntryID=@FEntryID 
delete from crm_CustContactTeam where FID=@FEntryID 
";
                SqlParameter[] pt = new SqlParameter[]
                {
                    new SqlParameter("@FEntryID", ContactID)
                };
           

            // Any affected row reports "OK" rather than "操作成功".
            return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.ExecuteNonQuery(sql, pt, CommandType.Text) > 0 ? "OK" : "操作失败" });
        }
        #endregion

        #region  联系人更换负责人
        /// <summary>
        /// 更换联系人负责人
        /// </summary>
        public string ReplacContactToUser(string Contact, int ActionUser, string FToUserID, string IsSaveTeam, bool JudgeJurisdiction)
        {
            // This check runs regardless of JudgeJurisdiction, so cascades from
            // ReplaceCustomerToUser are also subject to it.
            ApiResult result = QueryUserActionJurisdictionService(Contact, ActionUser, "crm_CustContact");
            if (result.Code != "ok")
            {
                return JsonHelper.ToJson(result);
            }

            string sql = "";
            // Optionally keeps the acting user on the contact's team with FPower 0, inserting only
            // if absent.
            if (IsSaveTeam == "true")
            {
                sql = @"   
if((select COUNT(1) from crm_CustContactTeam where FID=@Contact and FUserID=@ActionUser )<1)    
    insert into crm_CustContactTeam(FID,FUserID,FPower) values(@Contact,@ActionUser,0)  " + Environment.NewLine;
            }

            #region
            // Mirrors the customer reassignment: it removes the new owner from the team and
            // changes the owner only where ActionUser currently owns the contact. It then appends
            // the optional insert and returns how many rows the new owner now holds, with no pool
            // rule applied.
            string sql1 = @"
begin tran
    delete from crm_CustContactTeam where FID=@Contact and FUserID=@FUserID 
    update crm_CustContact set FToUser = @FUserID,FModifierDate = GETDATE(),FModifierID=@ActionUser where FEntryID=@Contact and FToUser=@ActionUser    
    " + sql + @"    
         
    select COUNT(1) num from crm_CustContact where FEntryID=@Contact and FToUser=@FUserID   
if @@ERROR!=0  
	rollback tran 
else   
	commit tran 
";
            #endregion

            SqlParameter[] pt = new SqlParameter[]
            {
                new SqlParameter ("@FUserID",FToUserID),
                new SqlParameter ("@ActionUser",ActionUser),
                new SqlParameter ("@Contact",Contact),
            };
            // The first cell is the count from the final select in the batch.
            string result1 = sqlHelper.GetDataSet(sql1, pt, CommandType.Text).Tables[0].Rows[0][0].ToString();

            // A non-numeric first cell makes Convert.ToInt32 throw, and the catch returns that
            // text as the message.
            try
            {

                return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = Convert.ToInt32(result1) > 0 ? "操作成功" : "操作失败" });
            }
            catch (Exception)
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = result1 });
            }
        }
        #endregion

        #endregion
    }
}
