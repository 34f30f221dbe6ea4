/*
 * Manages CRM team membership on customers, contacts and sales leads, voids those records, and
 * answers permission, admin and menu queries against SQL Server through sqlHelper. Each team and
 * discard method first calls IsBanAndPower and goes ahead only when it returns "OK"; otherwise its
 * message is returned unchanged. Removing a member sets FBan=1 on the team row, and adding inserts
 * a row only for users who are not the record's owner (FToUser) and have no row yet. The
 * customer-level add and remove can cascade to the customer's contacts and its sales lead by
 * calling the contact and lead methods. Results are Chinese status strings, or a dictionary of
 * them for the customer-level add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DorveLio.Help;

namespace DorveLio.BLL
{
    public partial class BLL_CRMService
    {
        /// <summary>
        /// 移除客户团队成员
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <param name="Member"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public string RemoveCustomerTeamMember(int CustomerID, string Member, int UserID, string Contact, string SaleLead)
        {
            // Member is spliced into an IN list (for example "5,7"), so it must pass TestIsInt
            // before any query runs; otherwise "参数异常" is returned.
            if (!TestIsInt(Member))
                return "参数异常";
            //是否禁用或无权限
            string s = IsBanAndPower("crm_Customer", "crm_CustomerTeam", UserID, CustomerID.ToString());
            // Only the exact string "OK" proceeds; any other text from IsBanAndPower, such as a
            // voided-data or no-permission message, is returned as the result.
            if (s == "OK")
            {
                // Soft removal: team rows for the listed users on this customer get FBan=1 and are
                // kept. The trailing select always yields '1', so the caller sees 1 whenever the
                // batch runs, however many rows were updated.
                string sql = @"
                update crm_CustomerTeam set FBan=1 where FID=@CustomerID and FUserID in(" + Member + @") 
                select '1' ErrorType";
                System.Data.SqlClient.SqlParameter[] sqlParams = new System.Data.SqlClient.SqlParameter[]{
                    new System.Data.SqlClient.SqlParameter("@CustomerID",CustomerID),
                    new System.Data.SqlClient.SqlParameter("@UserID",UserID)
                };
                // Contact IDs are gathered before the update so the cascade can reach the
                // customer's contacts. The list keeps a trailing comma, e.g. rows 11 and 12 give
                // "11,12,".
                string strContact = "";
                if (Contact == "true")
                {
                    // Contacts belong to a customer through crm_CustContact.FID, while each
                    // contact's own key is FEntryID, which is what the contact methods expect.
                    DataTable dtContact = sqlHelper.ExecuteQuery(" select distinct FEntryID from crm_CustContact where FID in(" + CustomerID.ToString() + ")  ", CommandType.Text);
                    for (int i = 0; i < dtContact.Rows.Count; i++)
                    {
                        strContact += dtContact.Rows[i][0]?.ToString() + ",";
                    }
                }
                string strSaleLead = "";
                if (SaleLead == "true")
                {
                    // A customer holds at most one linked lead in FSaleLead. Rows[0] requires the
                    // customer row to exist.
                    DataTable dtSaleLead = sqlHelper.ExecuteQuery("  select distinct FSaleLead from  crm_Customer where FID=" + CustomerID.ToString() + "  ", CommandType.Text);
                    // DBNull.ToString() is empty, so the empty-string test already excludes null
                    // database values; only a real lead ID is kept.
                    if (dtSaleLead.Rows[0][0] != null && dtSaleLead.Rows[0][0].ToString() != "" && dtSaleLead.Rows[0][0] != DBNull.Value)
                    {
                        strSaleLead = dtSaleLead.Rows[0][0].ToString();
                    }
                }
                // The update batch runs only after both lookups, so the cascade lists reflect the
                // customer as it was before this call.
                DataSet ds = sqlHelper.GetDataSet(sql, sqlParams, CommandType.Text);
                try
                {
                    // The cascade runs only when the first cell parses to a number above zero,
                    // which with the fixed '1' means the batch returned normally. The cascaded
                    // calls' return strings are not added to this method's result.
                    if (Convert.ToInt32(ds.Tables[0].Rows[0][0]) > 0)
                    {
                        if (Contact == "true" && strContact.Length > 0)
                        {
                            // The trailing comma is cut off, e.g. "11,12," becomes "11,12". The
                            // contact method runs its own IsBanAndPower over every listed contact,
                            // so lacking rights on any one of them changes none.
                            RemoveContactTeamMember(strContact.Substring(0, strContact.Length - 1), Member, UserID, false);
                        }
                        if (SaleLead == "true" && strSaleLead != "")
                        {
                            // The lead ID string read above is converted to int; the lead method
                            // applies its own IsBanAndPower check on that lead.
                            RemoveSaleLeadTeamMember(Convert.ToInt32(strSaleLead), Member, UserID, false);
                        }
                    }
                }
                catch
                { }
                // The first cell decides the message: "1" gives "操作成功", "0" gives "操作失败", and
                // non-numeric text falls into the catch and is returned as it stands.
                string Result = ds.Tables[0].Rows[0][0].ToString();
                string OperationResultReturn;
                try
                {
                    OperationResultReturn = Convert.ToInt32(Result) > 0 ? "操作成功" : "操作失败";
                }
                catch (Exception ex)
                {
                    OperationResultReturn = Result;
                }
                return OperationResultReturn;
            }
            else
            {
                return s;
            }

        }
        /// <summary>
        /// 移除联系人团队成员
        /// </summary>
        /// <param name="EntryID"></param>
        /// <param name="Member"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public string RemoveContactTeamMember(string EntryID, string Member, int UserID, bool JudgeJurisdiction)
        {
            // Both the member list and the contact list are spliced into SQL, so both must pass
            // TestIsInt; EntryID may hold several comma-separated contact IDs when called from a
            // customer cascade.
            if (TestIsInt(Member) && TestIsInt(EntryID))
            {
                // The local variable shares the method's name, so the call needs this. to reach
                // the method rather than the string.
                string IsBanAndPower = this.IsBanAndPower("crm_CustContact", "crm_CustContactTeam", UserID, EntryID);
                if (IsBanAndPower == "OK")
                {
                    string sql = string.Empty;
                    // With one contact, the SQL repeats the permission test inside the batch: the
                    // user must own the contact or hold a FPower=1 team row, or the batch returns
                    // the text '无操作权限'. With several contacts, only IsBanAndPower guards the
                    // update.
                    if (EntryID.IndexOf(',') == -1)
                        sql = @"
                        if (select count(1) from crm_CustContact where FToUser=@UserID and FEntryID=@EntryID)<1 and (select COUNT(1) from crm_CustContactTeam where FUserID=@UserID and FID=@EntryID and FPower=1)<1         
	                        select '无操作权限' ErrorType   
                        else    
                        begin   
                            --delete from crm_CustContactTeam where FID=@EntryID and FUserID in(" + Member + @") 
                            update crm_CustContactTeam set FBan=1 where FID=@EntryID and FUserID in(" + Member + @") 
	                        select '1' ErrorType    
                        end 
                        --and((select count(1) from crm_CustContact where FToUser=@UserID and FEntryID=@EntryID)>0 or (select COUNT(1) from crm_CustContactTeam where FUserID=@UserID and FID=@EntryID and FPower=1)>0)";
                    else
                        sql = @"
                        --delete from crm_CustContactTeam where FID in(" + EntryID + @") and FUserID in(" + Member + @")  
                        update crm_CustContactTeam set FBan=1 where FID in(" + EntryID + @") and FUserID in(" + Member + @")  
	                    select '1' ErrorType
                        ";
                    // The single-contact branch reads @EntryID and @UserID; the multi-contact
                    // branch has its IDs spliced into the text.
                    System.Data.SqlClient.SqlParameter[] sqlParams = new System.Data.SqlClient.SqlParameter[]{
                        new System.Data.SqlClient.SqlParameter("@EntryID",EntryID),
                        new System.Data.SqlClient.SqlParameter("@UserID",UserID)
                    };
                    DataSet ds = sqlHelper.GetDataSet(sql, sqlParams, CommandType.Text);
                    // In the single-contact branch this cell may be '无操作权限'; Convert.ToInt32 then
                    // throws and the catch returns that text to the caller.
                    string Result = ds.Tables[0].Rows[0][0].ToString();
                    string OperationResultReturn;
                    try
                    {
                        OperationResultReturn = Convert.ToInt32(Result) > 0 ? "操作成功" : "操作失败";
                    }
                    catch (Exception ex)
                    {
                        OperationResultReturn = Result;
                    }
                    return OperationResultReturn;
                }
                else return IsBanAndPower;

            }
            else
            {
                return "参数异常";
            }
        }
        /// <summary>
        /// 移除销售线索团队成员
        /// </summary>
        /// <param name="Sale"></param>
        /// <param name="Member"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public string RemoveSaleLeadTeamMember(int Sale, string Member, int UserID, bool JudgeJurisdiction)
        {
            // Only Member is checked here; Sale is an int and is checked by IsBanAndPower against
            // crm_SaleLead.
            if (!TestIsInt(Member))
                return "参数异常";
            string IsBanAndPower = this.IsBanAndPower("crm_SaleLead", "crm_SaleLeadTeam", UserID, Sale.ToString());
            if (IsBanAndPower == "OK")
            {
                // Same soft removal as for customers: matching lead team rows get FBan=1, and the
                // fixed '1' makes the result "操作成功" whenever the batch runs.
                string sql = @"
                    --delete from crm_SaleLeadTeam where FID=@Sale and FUserID in(" + Member + @") 
                    update crm_SaleLeadTeam set FBan=1 where FID=@Sale and FUserID in(" + Member + @")
                    select '1' ErrorType";
                System.Data.SqlClient.SqlParameter[] sqlParams = new System.Data.SqlClient.SqlParameter[]{
                    new System.Data.SqlClient.SqlParameter("@Sale",Sale),
                    new System.Data.SqlClient.SqlParameter("@UserID",UserID)
                };
                DataSet ds = sqlHelper.GetDataSet(sql, sqlParams, CommandType.Text);
                string Result = ds.Tables[0].Rows[0][0].ToString();
                string OperationResultReturn;
                try
                {
                    OperationResultReturn = Convert.ToInt32(Result) > 0 ? "操作成功" : "操作失败";
                }
                catch (Exception ex)
                {
                    OperationResultReturn = Result;
                }
                return OperationResultReturn;
            }
            else return IsBanAndPower;

        }
        /// <summary>
        /// 添加客户团队成员
        /// </summary>
        /// <param name="Member"></param>
        /// <param name="ActionUser"></param>
        /// <param name="CustomerID"></param>
        /// <returns></returns>
        public System.Collections.Generic.Dictionary<string, string> AddCustomerTeamMember(string Member, int ActionUser, int CustomerID, int AssignAuthority, string Contact, int ContactAssignAuthority, string SaleLead, int SaleLeadAssignAuthority)
        {
            // Results are keyed by step name: "添加客户团队成员" is always present, the contact and lead
            // keys only when those cascades run or an exception occurs.
            System.Collections.Generic.Dictionary<string, string> Result = new System.Collections.Generic.Dictionary<string, string>();
            // Member goes straight into the generated SQL, so it is checked before the permission
            // query.
            if (!TestIsInt(Member))
            {
                Result.Add("添加客户团队成员", "参数异常");
                return Result;
            }
            string IsBanAndPower = this.IsBanAndPower("crm_Customer", "crm_CustomerTeam", ActionUser, CustomerID.ToString());
            //判断是否存在权限
            if (IsBanAndPower == "OK")
            {
                string fMember = "";
                // One guarded statement is built per member: the insert happens only if the member
                // is not the customer's owner and has no team row for this customer, banned or
                // not. For Member "5,7" with owner 5, only user 7 is inserted. If FToUser is NULL
                // the <> test is unknown and nothing is inserted.
                if (Member.IndexOf(',') != -1)
                {
                    string[] FMembers = Member.Split(',');
                    for (int i = 0; i < FMembers.Length; i++)
                    {
                        // AssignAuthority is written into FPower; FPower=1 is what IsBanAndPower
                        // and QueryActionJurisdiction treat as a team member with operating
                        // rights.
                        fMember += "  " + @"
                        if((" + FMembers[i] + "<>(select FToUser from crm_Customer where FID=@CustomerID)) and (select COUNT(1) from crm_CustomerTeam where FID=@CustomerID and FUserID=" + FMembers[i] + " )<1)    " + @"
                            insert into crm_CustomerTeam(FID,FUserID,FPower) values(@CustomerID,'" + FMembers[i] + @"','" + AssignAuthority.ToString() + @"')  " + Environment.NewLine;
                    }
                }
                else
                {
                    // A single member gets the same guarded insert without the loop.
                    fMember = @"   
                    if((" + Member + "<>(select FToUser from crm_Customer where FID=@CustomerID)) and (select COUNT(1) from crm_CustomerTeam where FID=@CustomerID and FUserID=" + Member + @" )<1)    
                        insert into crm_CustomerTeam(FID,FUserID,FPower) values(@CustomerID,'" + Member + @"','" + AssignAuthority.ToString() + @"')  " + Environment.NewLine;
                }
                // The fixed '1' row makes the batch report success even when every insert was
                // skipped by its guard.
                string sql = fMember + Environment.NewLine + "select '1' ErrorType  ";
                System.Data.SqlClient.SqlParameter[] sqlParams = new System.Data.SqlClient.SqlParameter[]{
                    new System.Data.SqlClient.SqlParameter("@CustomerID",CustomerID),
                    new System.Data.SqlClient.SqlParameter("@ActionUser",ActionUser)
                };
                DataSet ds = sqlHelper.GetDataSet(sql, sqlParams, CommandType.Text);
                // The raw first cell is stored, so a successful customer step shows "1" instead of
                // "操作成功".
                Result.Add("添加客户团队成员", ds.Tables[0].Rows[0][0].ToString());
                try
                {
                    // Cascades run only after the customer step returned a number above zero; both
                    // use the same member list and their own authority values.
                    if (Convert.ToInt32(ds.Tables[0].Rows[0][0]) > 0)
                    {
                        //添加客户附属联系人团队成员
                        if (Contact == "true")
                        {
                            string strContact = "";
                            // Collects every contact under the customer as a comma list for
                            // AddContactTeamMember.
                            DataTable dtContact = sqlHelper.ExecuteQuery(" select distinct FEntryID from crm_CustContact where FID in(" + CustomerID.ToString() + ")  ", CommandType.Text);
                            for (int i = 0; i < dtContact.Rows.Count; i++)
                            {
                                strContact += dtContact.Rows[i][0]?.ToString() + ",";
                            }
                            if (strContact.Length > 0)
                            {
                                // Contacts receive ContactAssignAuthority as FPower, which can
                                // differ from the customer-level AssignAuthority.
                                Result.Add("添加联系人团队成员", AddContactTeamMember(Member, ActionUser, strContact.Substring(0, strContact.Length - 1), ContactAssignAuthority, false));
                            }
                            else
                            {
                                Result.Add("添加联系人团队成员", "该客户无附属联系人");
                            }
                        }
                        //添加客户销售线索团队成员
                        if (SaleLead == "true")
                        {
                            // Looks up the customer's single linked lead; Rows[0] requires the
                            // customer row to exist.
                            DataTable dtSaleLead = sqlHelper.ExecuteQuery("  select distinct FSaleLead from  crm_Customer where FID=" + CustomerID.ToString() + "  ", CommandType.Text);
                            if (dtSaleLead.Rows[0][0] != null && dtSaleLead.Rows[0][0].ToString() != "" && dtSaleLead.Rows[0][0] != DBNull.Value)
                            {
                                // The lead team receives SaleLeadAssignAuthority as FPower.
                                Result.Add("添加销售线索团队成员", AddSaleLeadTeamMember(Member, ActionUser, Convert.ToInt32(dtSaleLead.Rows[0][0]), SaleLeadAssignAuthority, false));
                            }
                            else
                            {
                                Result.Add("添加销售线索团队成员", "该客户无附属销售线索");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The indexer adds or overwrites, unlike Add which throws on an existing key,
                    // so both cascade keys end up holding the exception text even if neither
                    // cascade had started.
                    Result["添加联系人团队成员"] = ex.Message;
                    Result["添加销售线索团队成员"] = ex.Message;
                }
            }
            else
            {
                Result.Add("添加客户团队成员", IsBanAndPower);

            }
            return Result;
        }
        /// <summary>
        /// 添加客户附属联系人团队成员
        /// </summary>
        /// <param name="Member"></param>
        /// <param name="EntryID"></param>
        /// <param name="ActionUser"></param>
        /// <returns></returns>
        public string AddContactTeamMember(string Member, int ActionUser, string EntryID, int AssignAuthority, bool JudgeJurisdiction)
        {
            // EntryID is not checked here; IsBanAndPower checks it next and returns "数据异常" when
            // TestIsInt fails.
            if (!TestIsInt(Member))
                return "参数异常";
            string IsBanAndPower = this.IsBanAndPower("crm_CustContact", "crm_CustContactTeam", ActionUser, EntryID);
            if (IsBanAndPower == "OK")
            {
                string fMember = "";
                // Builds one guarded insert per member and contact pair. Member "5,7" with EntryID
                // "11,12" gives four statements: 5/11, 5/12, 7/11, 7/12. Each skips the contact's
                // owner and users who already have a row on that contact.
                if (Member.IndexOf(',') != -1)
                {
                    string[] FMembers = Member.Split(',');
                    for (int i = 0; i < FMembers.Length; i++)
                    {
                        // The contact list is split again for each member; the produced pairs are
                        // the same either way.
                        if (EntryID.IndexOf(',') != -1)
                        {
                            string[] FEntryIDs = EntryID.Split(',');
                            for (int j = 0; j < FEntryIDs.Length; j++)
                            {
                                fMember += "  " + @"
                                if((" + FMembers[i] + "<>(select FToUser from crm_CustContact where FEntryID=" + FEntryIDs[j] + @" )) and (select COUNT(1) from crm_CustContactTeam where FID=" + FEntryIDs[j] + " and FUserID=" + FMembers[i] + @" )<1)    " + @"
                                    insert into crm_CustContactTeam(FID,FUserID,FPower) values(" + FEntryIDs[j] + "," + FMembers[i] + "," + AssignAuthority.ToString() + @")  " + Environment.NewLine;
                            }
                        }
                        else
                        {
                            fMember += "  " + @"
                            if((" + FMembers[i] + "<>(select FToUser from crm_CustContact where FEntryID=" + EntryID + @" )) and (select COUNT(1) from crm_CustContactTeam where FID='" + EntryID + @"' and FUserID=" + FMembers[i] + @" )<1)    " + @"
                                insert into crm_CustContactTeam(FID,FUserID,FPower) values('" + EntryID + @"'," + FMembers[i] + "," + AssignAuthority.ToString() + @")  " + Environment.NewLine;
                        }
                    }
                }
                else if (EntryID.IndexOf(',') != -1)
                {
                    string[] FEntryIDs = EntryID.Split(',');
                    for (int j = 0; j < FEntryIDs.Length; j++)
                    {
                        fMember += "  " + @"
                            if((" + Member + "<>(select FToUser from crm_CustContact where FEntryID=" + FEntryIDs[j] + @" )) and (select COUNT(1) from crm_CustContactTeam where FID='" + FEntryIDs[j] + @"' and FUserID=" + Member + @" )<1)    " + @"
                                insert into crm_CustContactTeam(FID,FUserID,FPower) values('" + FEntryIDs[j] + @"'," + Member + "," + AssignAuthority.ToString() + @")  " + Environment.NewLine;
                    }
                }
                else
                {
                    // One member and one contact: a single guarded insert.
                    fMember = @"   
                        if((" + Member + "<>(select FToUser from crm_CustContact where FEntryID=" + EntryID + @" )) and (select COUNT(1) from crm_CustContactTeam where FID='" + EntryID + @"' and FUserID=" + Member + @" )<1)    " + @"
                            insert into crm_CustContactTeam(FID,FUserID,FPower) values('" + EntryID + @"'," + Member + "," + AssignAuthority.ToString() + @")  " + Environment.NewLine;
                }
                // As in the other add methods, the fixed '1' reports success whether or not any
                // insert passed its guard.
                string sql = fMember + @"  
                select '1' ErrorType";
                System.Data.SqlClient.SqlParameter[] sqlParams = new System.Data.SqlClient.SqlParameter[]{
                    new System.Data.SqlClient.SqlParameter("@ActionUser",ActionUser)
                };
                DataSet ds = sqlHelper.GetDataSet(sql, sqlParams, CommandType.Text);
                string Result = ds.Tables[0].Rows[0][0].ToString();
                string OperationResultReturn;
                try
                {
                    OperationResultReturn = Convert.ToInt32(Result) > 0 ? "操作成功" : "操作失败";
                }
                catch (Exception ex)
                {
                    OperationResultReturn = Result;
                }
                return OperationResultReturn;
            }
            else return IsBanAndPower;

        }
        /// <summary>
        /// 添加销售线索团队成员
        /// </summary>
        /// <param name="Member"></param>
        /// <param name="LeadID"></param>
        /// <param name="ActionUser"></param>
        /// <returns></returns>
        public string AddSaleLeadTeamMember(string Member, int ActionUser, int LeadID, int AssignAuthority, bool JudgeJurisdiction)
        {
            // LeadID is an int; only the member list needs TestIsInt before it is spliced into
            // SQL.
            if (!TestIsInt(Member))
                return "参数异常";
            string IsBanAndPower = this.IsBanAndPower("crm_SaleLead", "crm_SaleLeadTeam", ActionUser, LeadID.ToString());
            if (IsBanAndPower == "OK")
            {
                string fMember = "";
                // One guarded insert per member, skipping the lead's owner and users who already
                // have any row on this lead; the lead ID itself goes in as @LeadID.
                if (Member.IndexOf(',') != -1)
                {
                    string[] FMembers = Member.Split(',');
                    for (int i = 0; i < FMembers.Length; i++)
                    {
                        fMember += "  " + @"
                        if((" + FMembers[i] + "<>(select FToUser from crm_SaleLead where FID=@LeadID)) and (select COUNT(1) from crm_SaleLeadTeam where FID=@LeadID and FUserID=" + FMembers[i] + " )<1)    " + @"
                            insert into crm_SaleLeadTeam(FID,FUserID,FPower) values(@LeadID," + FMembers[i] + "," + AssignAuthority.ToString() + @")  " + Environment.NewLine;
                    }
                }
                else
                {
                    fMember = @"   
                    if((" + Member + "<>(select FToUser from crm_SaleLead where FID=@LeadID)) and (select COUNT(1) from crm_SaleLeadTeam where FID=@LeadID and FUserID=" + Member + @" )<1)    " + @"
                        insert into crm_SaleLeadTeam(FID,FUserID,FPower) values(@LeadID," + Member + "," + AssignAuthority.ToString() + @")  " + Environment.NewLine;
                }
                // The final select '1' is the only value the result message is based on.
                string sql = fMember + Environment.NewLine + @"     
                select '1' ErrorType  ";
                System.Data.SqlClient.SqlParameter[] sqlParams = new System.Data.SqlClient.SqlParameter[]{
                    new System.Data.SqlClient.SqlParameter("@LeadID",LeadID),
                    new System.Data.SqlClient.SqlParameter("@ActionUser",ActionUser)
                };
                DataSet ds = sqlHelper.GetDataSet(sql, sqlParams, CommandType.Text);
                // "1" becomes "操作成功"; text that is not a number would be returned unchanged by the
                // catch.
                string Result = ds.Tables[0].Rows[0][0].ToString();
                string OperationResultReturn;
                try
                {
                    OperationResultReturn = Convert.ToInt32(Result) > 0 ? "操作成功" : "操作失败";
                }
                catch (Exception ex)
                {
                    OperationResultReturn = Result;
                }
                return OperationResultReturn;
            }
            else return IsBanAndPower;

        }
        /// <summary>
        /// 查询用户是否有对应数据的操作权限
        /// </summary>
        /// <param name="ID">类型：客户时,表示客户FID;联系人时,表示联系人FEntryID;销售线索时,表示销售线索FID;客户公海池时,表示公海池中客户表FID;销售线索池时,表示公海池中销售线索FID;公海池所属客户时,表示所属客户FID;所属销售线索池时,表示所属销售线索FID</param>
        /// <param name="ActionUser">用户FID</param>
        /// <returns>[true]:有权，[flase]:无权</returns>
        public DataSet QueryActionJurisdiction(string ID, int ActionUser, string QueryType)
        {
            // An ID that fails TestIsInt yields an empty DataSet with no tables, so callers must
            // check Tables.Count before reading results.
            if (TestIsInt(ID))
            {
                string sql = "";
                int Count = 0;
                // Count is the number of IDs requested, split on an ASCII comma, otherwise on a
                // full-width comma, otherwise 1; "3,4,9" gives 3. Each check reports 'true' only
                // when its matching row count reaches Count.
                if (ID.IndexOf(',') != -1)
                    Count = ID.Split(',').Length;
                else if (ID.IndexOf('，') != -1)
                    Count = ID.Split('，').Length;
                else
                    Count = 1;
                // Each type produces two single-row tables named Jurisdiction: first whether the
                // user owns every listed record, then whether the user has rights through the team
                // table (FPower=1) or, for pool types, is listed in the pool's manager table.
                switch (QueryType)
                {
                    // Customers: ownership by crm_Customer.FToUser, then a FPower=1 row in
                    // crm_CustomerTeam.
                    case "客户":
                        sql = @"
if((select COUNT(1) from crm_Customer where FID in(" + ID + ") and FToUser=@ActionUser)>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) Jurisdiction from crm_CustomerTeam where FID in(" + ID + ") and FUserID=@ActionUser and FPower=1 )>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction   
" + Environment.NewLine;
                        break;
                    // Contacts are matched by FEntryID in crm_CustContact, but by FID in
                    // crm_CustContactTeam, where FID stores the contact's entry ID.
                    case "联系人":
                        sql = @"
if((select COUNT(1) from crm_CustContact where FEntryID in(" + ID + ") and FToUser=@ActionUser)>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) Jurisdiction from crm_CustContactTeam where FID in(" + ID + ") and FUserID=@ActionUser and FPower=1 )>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction   
" + Environment.NewLine;
                        break;
                    case "销售线索":
                        sql = @"
if((select COUNT(1) from crm_SaleLead where FID in(" + ID + ") and FToUser=@ActionUser)>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) Jurisdiction from crm_SaleLeadTeam where FID in(" + ID + ") and FUserID=@ActionUser and FPower=1 )>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
" + Environment.NewLine;
                        break;
                    // Pool checks compare against the pool's FToUser and its manager table; the
                    // manager check has no FPower condition.
                    case "客户公海池":
                        sql = @"
if((select COUNT(1) from crm_CustomerSea where FID in(" + ID + ") and FToUser=@ActionUser)>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) from crm_CustomerSeaManageUser where FID in(" + ID + ") and FUserID=@ActionUser)>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
" + Environment.NewLine;
                        break;
                    case "销售线索池":
                        sql = @"
if((select COUNT(1) from crm_SaleLeadSea where FID in(" + ID + ") and FToUser=@ActionUser)>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) from crm_SaleLeadSeaManageUser where FID in(" + ID + ") and FUserID=@ActionUser)>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
" + Environment.NewLine;
                        break;
                    // The 所属 types take customer or lead IDs and test the pools those records
                    // point to through FToSeaID, not the records themselves.
                    case "所属客户公海池":
                        sql = @"
if((select COUNT(1) from crm_CustomerSea where FID in(select FToSeaID from crm_Customer where FID in(" + ID + @")) and FToUser=@ActionUser)>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) from crm_CustomerSeaManageUser where FID in(select FToSeaID from crm_Customer where FID in(" + ID + @")) and FUserID=@ActionUser)>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
" + Environment.NewLine;
                        break;
                    case "所属销售线索池":
                        sql = @"
if((select COUNT(1) from crm_SaleLeadSea where FID in(select FToSeaID from crm_SaleLead where FID in(" + ID + @")) and FToUser=@ActionUser)>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) from crm_SaleLeadSeaManageUser where FID in(select FToSeaID from crm_SaleLead where FID in(" + ID + @")) and FUserID=@ActionUser)>=CONVERT(int,@Count))" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
" + Environment.NewLine;
                        break;
                    // An unknown QueryType returns an empty DataSet before any database call.
                    default:
                        return new DataSet();
                }
                // A third table is appended for every type: 'true' when the user is the t_User row
                // numbered 'administrator'. Callers read Tables[0] owner, Tables[1] team or
                // manager, Tables[2] admin.
                sql += @"    
if((select COUNT(1) from t_User where FNumber='administrator' and FID=@ActionUser )>0)" + @"
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
";
                // Count goes in as an int parameter and is compared to each COUNT(1) through
                // CONVERT.
                System.Data.SqlClient.SqlParameter[] sqlParams = new System.Data.SqlClient.SqlParameter[]{

                    new System.Data.SqlClient.SqlParameter("@ActionUser",ActionUser),
                    new System.Data.SqlClient.SqlParameter("@Count",Count)
                };
                return sqlHelper.GetDataSet(sql, sqlParams, CommandType.Text);
            }
            else
            {
                return new DataSet();
            }

        }
        /// <summary>
        /// 设置客户为作废
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <param name="FUser"></param>
        /// <returns></returns>
        public string DiscardCustomer(string CustomerID, int FUser)
        {
            //是否禁用或无权限
            string s = IsBanAndPower("crm_Customer", "crm_CustomerTeam", FUser, CustomerID.ToString());
            // IsBanAndPower has already rejected lists with any voided customer, so this update
            // changes only records that were not voided.
            if (s == "OK")
            {
                // Voiding sets FBan=1 on the customer rows themselves; the comma list in
                // CustomerID voids several at once.
                string sql = " update crm_Customer set FBan=1 where FID in(" + CustomerID + "); ";
                try
                {
                    // Returns "OK" when at least one row changed, unlike the team methods, which
                    // return "操作成功"; a database exception comes back as its message text.
                    return sqlHelper.ExecuteNonQuery(sql, CommandType.Text) > 0 ? "OK" : "操作失败";
                }
                catch (Exception excep)
                {
                    return excep.Message;
                }
            }
            else
            {
                return s;
            }
        }
        /// <summary>
        /// 设置销售线索为作废
        /// </summary>
        /// <param name="LeadID"></param>
        /// <param name="FUser"></param>
        /// <returns></returns>
        public string DiscardSaleLead(string LeadID, int FUser)
        {
            //是否禁用或无权限
            string s = IsBanAndPower("crm_SaleLead", "crm_SaleLeadTeam", FUser, LeadID);
            if (s == "OK")
            {
                // Leads are voided by FID; the same FBan flag makes IsBanAndPower refuse later
                // operations on them.
                string sql = " update crm_SaleLead set FBan=1 where FID in(" + LeadID + "); ";
                try
                {
                    return sqlHelper.ExecuteNonQuery(sql, CommandType.Text) > 0 ? "OK" : "操作失败";
                }
                catch (Exception excep)
                {
                    return excep.Message;
                }
            }
            else
            {
                return s;
            }
        }
        /// <summary>
        ///  设置联系人为作废
        /// </summary>
        /// <param name="ContactID"></param>
        /// <param name="FUser"></param>
        /// <returns></returns>
        public string DiscardContact(string ContactID, int FUser)
        {
            //是否禁用或无权限
            string s = IsBanAndPower("crm_CustContact", "crm_CustContactTeam", FUser, ContactID);
            if (s == "OK")
            {
                // Contacts are keyed by FEntryID, matching how IsBanAndPower looks up
                // crm_CustContact.
                string sql = " update crm_CustContact set FBan=1 where FEntryID in(" + ContactID + "); ";
                try
                {
                    return sqlHelper.ExecuteNonQuery(sql, CommandType.Text) > 0 ? "OK" : "操作失败";
                }
                catch (Exception excep)
                {
                    return excep.Message;
                }
            }
            else
            {
                return s;
            }
        }
        /// <summary>
        /// 是否是管理员
        /// </summary>
        /// <param name="User">userid</param>
        /// <returns></returns>
        public bool QueryIsAdministrators(int User)
        {
            // Admin here means the t_User row whose FNumber is 'administrator'; IsAdminRole
            // instead tests membership of role 1. COUNT(1) always returns one row, so Rows[0] is
            // present.
            string sql = "select COUNT(1) from t_User where FNumber='administrator' and FID=@User ";
            System.Data.SqlClient.SqlParameter[] sqlParams = new System.Data.SqlClient.SqlParameter[]{
                    new System.Data.SqlClient.SqlParameter("@User",User)
                };
            if (Convert.ToInt32(sqlHelper.ExecuteQuery(sql, sqlParams, CommandType.Text).Rows[0][0]) <= 0)
                return false;
            return true;
        }
        /// <summary>
        /// 查询管理员用户FID 如果没有则返回0
        /// </summary>
        /// <returns></returns>
        public int QueryAdministratorsID()
        {
            // With no administrator row, Rows[0] throws and the catch returns 0; with several rows
            // the first returned is used.
            string sql = "select FID from t_User where FNumber='administrator'";
            DataTable dt = sqlHelper.ExecuteQuery(sql, CommandType.Text);
            try
            {
                return Convert.ToInt32(dt.Rows[0][0]);
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// 转发工作圈
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FWorkCircleID"></param>
        /// <param name="Content"></param>
        /// <returns></returns>
        public string FForwardWorkCircle(int FUserID, int FWorkCircleID, string Content, int OpenType)
        {
            // Each key is a new object[] holding a Guid and the SQL text; arrays compare by
            // reference, so keys never collide even for identical SQL.
            Dictionary<object[], System.Data.SqlClient.SqlParameter[]> sqlParams = new Dictionary<object[], System.Data.SqlClient.SqlParameter[]>();

            // The new post is marked as a forward (FIsForward=1, FForwardID = original post),
            // starts with zero likes and forwards, and gets the server time from getdate().
            string sql = @"
            insert into crm_WorkCircle(FUserID,FContent,FShowObject,FDateTime,FLikeNum,FForwardNum,FIsForward,FForwardID,FFromPort,FOpenType) values(@FUserID,@Content,0,getdate(),0,0,1,@FForwardID,'浏览器',@FOpenType)";
            System.Data.SqlClient.SqlParameter[] parsWorkCircle = new System.Data.SqlClient.SqlParameter[]{
                new System.Data.SqlClient.SqlParameter("@FUserID",FUserID),
                new System.Data.SqlClient.SqlParameter("@FForwardID",FWorkCircleID),
                new System.Data.SqlClient.SqlParameter("@Content",Content),
                new System.Data.SqlClient.SqlParameter("@FOpenType",OpenType)
            };


            sqlParams.Add(new object[] { Guid.NewGuid(), sql }, parsWorkCircle);

            // Notifies the original post's author: the insert copies FUserID from the forwarded
            // crm_WorkCircle row and records message type '转发'. If that row does not exist, no
            // message row is inserted.
            string sqlMessage = @"insert into crm_Message(FUserID,FWorkCircleID,FDateTime,FIsRead,FMessageType)
            select FUserID," + FWorkCircleID.ToString() + @",getdate(),0,'转发' from crm_WorkCircle where FID=" + FWorkCircleID.ToString();
            // This statement has its IDs spliced into the text, so it is added with null
            // parameters.
            sqlParams.Add(new object[] { Guid.NewGuid(), sqlMessage }, null);
            // Both statements go to ExecuteSqlTranParas together, and its string is returned as
            // the result.
            return sqlHelper.ExecuteSqlTranParas(sqlParams);
        }
        /// <summary>
        /// 查询用户的菜单权限
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public DataSet QureUserMenu(int FUserID)
        {
            string sql = "";
            // Admin-role users get every menu under parent 103 and their children; both branches
            // return two tables, top-level menus then sub-menus, but only the non-admin tables
            // carry the FPName column.
            if (IsAdminRole(FUserID))
            {
                sql = @"select * from t_Tree where FParentID=103
                select * from t_Tree where FParentID in(select FBillID from t_Tree where FParentID=103)";
            }
            else
            {
                // Non-admin menus are the FType=2 nodes under 103 granted through t_RoleMenu to
                // any role the user has in t_RoleUser. SELECT INTO returns no result set, so the
                // first returned table comes from select * from #menu, and #menu is dropped at the
                // end of the same batch.
                sql = @"select tt.*,t1.FName as FPName 
                into #menu from t_Tree tt left join t_tree t1 on tt.FParentID=t1.FBillID where tt.FType=2 and tt.FParentID=103 
                and tt.FBillID in(select distinct FBillID 
                from t_RoleMenu 
                where FID in(select tt.FID from t_RoleOrg tt left join t_RoleUser t1 on tt.FID=t1.FID where t1.FUserID=" + FUserID.ToString() + @")) order by FID
                select * from  #menu
                select  tt.*,t1.FName as FPName from t_Tree tt
                inner join #menu t0 on tt.FParentID=t0.FBillID
                left join t_tree t1 on tt.FParentID=t1.FBillID 
                where tt.FType=3 and tt.FBillID in(select distinct FBillID from t_RoleMenu where FID in(select tt.FID from t_RoleOrg tt left join t_RoleUser t1 on tt.FID=t1.FID where t1.FUserID=" + FUserID.ToString() + ")) order by FID" + @"
                drop table #menu";
            }
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }
        /// <summary>
        /// 查询用户菜单功能权限
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public string QureUserMenuButton(int FUserID, int FBillID)
        {
            string sql = "";
            // For admin roles, every FType=9 child name under the bill is joined with commas; FOR
            // XML PATH builds ",A,B" and STUFF removes the first character, leaving "A,B".
            if (IsAdminRole(FUserID))
            {
                sql = @"select " + FBillID.ToString() + @" FBillID,FBtnID=STUFF((SELECT ','+FName FROM t_Tree where FType=9 and FParentID=" + FBillID.ToString() + @" FOR XML PATH('')), 1, 1, '') ";

            }
            else
            {
                // Non-admin buttons are the distinct FBtnID values the user's roles grant on this
                // bill. The separator is ", " and STUFF removes only the comma, so IDs 3 and 5
                // come back as " 3, 5".
                sql = @"
                select " + FBillID.ToString() + @" FBillID,STUFF((SELECT ', '+t1.FBtnID FROM (
                select tt.FBillID,tt.FBtnID from t_RoleMenu tt
                inner join (select tt.FID from t_RoleOrg tt left join t_RoleUser t1 on tt.FID=t1.FID where t1.FUserID=" + FUserID.ToString() + @")t1
                on tt.FID=t1.FID where FBillID=" + FBillID.ToString() + @" group by tt.FBillID,tt.FBtnID
                ) t1 FOR XML PATH('')), 1, 1, '') FBtnID
                ";


            }
            DataTable dt = sqlHelper.GetDataSet(sql, null, CommandType.Text).Tables[0];
            if (dt.Rows.Count > 0)
            {
                // The aggregate select returns one row; when nothing matches, FBtnID is NULL and
                // DBNull.ToString() yields an empty string.
                return dt.Rows[0]["FBtnID"].ToString();
            }
            else
                return "";
        }
        /// <summary>
        /// 判断是否是管理员
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        private bool IsAdminRole(int FUserID)
        {
            // Admin role means a t_RoleUser row with FID=1 for this user; any returned row makes
            // it true.
            string sql = "select 1 from t_RoleUser where FUserID=" + FUserID.ToString() + " and FID=1";
            if (sqlHelper.GetDataSet(sql, null, CommandType.Text).Tables[0].Rows.Count > 0)
                return true;
            return false;
        }
        /// <summary>
        /// 是否禁用或无权限
        /// </summary>
        /// <param name="FTableName"></param>
        /// <param name="TeamTableName">团队表</param>
        /// <param name="FUserID"></param>
        /// <param name="ID">操作的ID多个用逗号分隔如：1,2</param>
        /// <returns></returns>
        public string IsBanAndPower(string FTableName, string TeamTableName, int FUserID, string ID)
        {
            // ID is spliced into three queries, so a list that fails TestIsInt is rejected with
            // "数据异常" before any query.
            if (!TestIsInt(ID))
                return "数据异常";
            // idCount counts ASCII-comma parts only; "1,2" gives 2. Repeated IDs count twice here
            // but match one row, so "3,3" can never reach "OK".
            int idCount = ID.Split(',').Length;
            // Three result sets: voided rows, rows the user owns, and team rows with FPower=1 and
            // FBan=0. Contacts are keyed by FEntryID in their main table, while team tables always
            // use FID.
            string sql = @"
                select 1 from " + FTableName + " where FBan=1 and " + (FTableName == "crm_CustContact" ? "FEntryID" : "FID") + " in(" + ID + @") --判断作废
                select 1 from " + FTableName + " where FToUser =" + FUserID.ToString() + " and " + (FTableName == "crm_CustContact" ? "FEntryID" : "FID") + " in(" + ID + @") --判断是否负责人
                select 1 from " + TeamTableName + " where FID in(" + ID + ") and FUserID=" + FUserID.ToString() + @" and FPower=1 and FBan=0 --判断团队成员是否有权限";

            System.Data.DataSet ds = sqlHelper.GetDataSet(sql, null, CommandType.Text);
            // Any voided row refuses the whole list; the message differs for one ID and for
            // several.
            if (ds.Tables[0].Rows.Count > 0)
            {

                if (idCount == 1)
                    return "数据已作废，不允许进行业务操作！";
                else
                    return "包含已作废数据，操作失败！";
            }
            else if (ds.Tables[1].Rows.Count == idCount || ds.Tables[2].Rows.Count == idCount)
                return "OK";
            else
            {
                // Reached when the user is neither owner nor powered team member for every ID; a
                // removed member (FBan=1) counts as having no team row.
                if (idCount == 1)
                    return "无此数据的操作权限！";
                else
                    return "包含无权限项，操作失败！";
            }
        }
    }
}
