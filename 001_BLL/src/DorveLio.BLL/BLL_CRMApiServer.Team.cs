/*
 * Implements the team and status operations of BLL_CRMApiServer for customers, sales leads and
 * contacts: discarding records, adding and removing team members, listing follow-up work-circle
 * records, and checking the ban flag, sea-pool rules and per-record operation rights. Each public
 * operation first validates its ID text with IsIdList (some also with TestIsInt) and then checks
 * rights, through QueryUserActionJurisdictionService or through the first cell of the three tables
 * returned by QueryActionJurisdiction. It then builds a T-SQL batch, runs it through sqlHelper and
 * wraps the outcome in an ApiResult that JsonHelper serializes. The customer-level add and remove
 * methods cascade to the customer's contacts and its sales lead by calling the contact and lead
 * methods with JudgeJurisdiction false, so rights are checked once, at customer level. The parent
 * reads each child's outcome by searching the child's returned JSON for "操作成功".
 */
using DorveLio.Module;
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DorveLio.Help;
using DorveLio.Common;
using Newtonsoft.Json;

namespace DorveLio.BLL
{
    public partial class BLL_CRMApiServer
    {
        #region  作废
        //作废

        /// <summary>
        /// 作废客户
        /// </summary>
        /// <param name="CustomerID">客户ID</param>
        /// <returns></returns>
        public string DiscardCustomer(string CustomerID, int FUser)
        {
            //判断权限
            ApiResult BackJudge = QueryUserActionJurisdictionService(CustomerID, FUser, "crm_Customer");
            // QueryUserActionJurisdictionService returns Code "ok" only when the ID passes
            // validation, the record is not banned, and the user is its FToUser or a team member
            // with FPower=1. Any other result is serialized and returned unchanged.
            if (BackJudge.Code != "ok")
            {
                return JsonHelper.ToJson(BackJudge);
            }

            string sql = "";
            // Sets the discard flag together with the time and the acting user. The ID text goes
            // straight into the IN list; it has already passed IsIdList inside the rights check,
            // so it holds only digits, commas and whitespace.
            sql += " update crm_Customer set FBan=1,FBanDate=GETDATE(),FBanerID=@FUserID where FID in(" + CustomerID + "); ";
            SqlParameter[] parameters = { new SqlParameter("@FUserID", FUser) };

            try
            {
                // A count above zero from ExecuteNonQuery gives "操作成功". Zero, for example when no
                // row matches the ID, gives "操作失败". Code stays "ok" in both cases.
                return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.ExecuteNonQuery(sql, parameters) > 0 ? "操作成功" : "操作失败" });
            }
            catch (Exception ex)
            {
                // A database exception is caught and returned with Code showMessage and the
                // exception message as Result.
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = ex.Message });
            }
        }

        /// <summary>
        /// 作废销售线索
        /// </summary>
        /// <param name="LeadID">销售线索ID</param>
        /// <returns></returns>
        public string DiscardSaleLead(string LeadID, int FUser)
        {
            //判断权限
            ApiResult BackJudge = QueryUserActionJurisdictionService(LeadID, FUser, "crm_SaleLead");
            if (BackJudge.Code != "ok")
            {
                return JsonHelper.ToJson(BackJudge);
            }

            string sql = "";
            // Same discard pattern as for customers, applied to crm_SaleLead rows keyed by FID.
            sql += " update crm_SaleLead set FBan=1,FBanDate=GETDATE(),FBanerID=@FUserID where FID in(" + LeadID + "); ";
            SqlParameter[] parameters = { new SqlParameter("@FUserID", FUser) };
            try
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.ExecuteNonQuery(sql, parameters) > 0 ? "操作成功" : "操作失败" });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = ex.Message });
            }
        }

        /// <summary>
        /// 作废联系人
        /// </summary>
        /// <param name="ContactID">联系人ID(多个逗号分隔)</param>
        /// <returns></returns>
        public string DiscardContact(string ContactID, int FUser)
        {
            //判断权限
            ApiResult BackJudge = QueryUserActionJurisdictionService(ContactID, FUser, "crm_CustContact");
            if (BackJudge.Code != "ok")
            {
                return JsonHelper.ToJson(BackJudge);
            }

            string sql = "";
            // Contacts are keyed by FEntryID, not FID, both here and in every other contact query
            // in this class.
            sql += " update crm_CustContact set FBan=1,FBanDate=GETDATE(),FBanerID=@FUserID where FEntryID in(" + ContactID + "); ";
            SqlParameter[] parameters = { new SqlParameter("@FUserID", FUser) };
            try
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.ExecuteNonQuery(sql, parameters) > 0 ? "操作成功" : "操作失败" });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = ex.Message });
            }
        }
        #endregion


        #region 添加团队成员 AddCustomerTeamMember/AddContactTeamMember/AddSaleLeadTeamMember
        /// <summary>
        /// 添加客户团队成员
        /// </summary>
        /// <param name="Member">成员ID</param>
        /// <param name="CustomerID">客户ID</param>
        /// <param name="ActionUser">操作用户</param>
        /// <param name="AssignAuthority">是否分配权限（0：否，1：是）</param>
        /// <param name="Contact">是否影响子级联系人（true：是，false：否）</param>
        /// <param name="ContactAssignAuthority">联系人是否分配权限（0：否，1：是）</param>
        /// <param name="SaleLead">是否影响子级销售线索（true：是，false：否）</param>
        /// <param name="SaleLeadAssignAuthority">销售线索是否分配权限（0：否，1：是）</param>
        /// <returns></returns>
        public string AddCustomerTeamMember(string Member, string ActionUser, string CustomerID, int AssignAuthority, string Contact, int ContactAssignAuthority, string SaleLead, int SaleLeadAssignAuthority)
        {
            // Result starts as null. If the ID check below fails, this object is serialized as is:
            // Code "ok" with no Result text.
            ApiResult BackResult = new ApiResult() { Code = "ok" };

            // Member and CustomerID must be digit lists. ActionUser is converted with
            // Convert.ToInt32 on the next line, outside any try, so non-numeric text throws out of
            // the method.
            if (TestIsInt(Member) && IsIdList(Member) && IsIdList(CustomerID))
            {
                //判断操作权限   功能负责人/客户负责人/客户当前用户/负责人权限
                DataSet DS = QueryActionJurisdiction(CustomerID, Convert.ToInt32(ActionUser), "客户");
                // Access is granted when any of the first three tables holds "true" in its first
                // cell. Reading Rows[0] of each table requires each of them to return at least one
                // row.
                if (DS.Tables[0].Rows[0][0].ToString() == "true" || (DS.Tables[1].Rows[0][0].ToString() == "true" || DS.Tables[2].Rows[0][0].ToString() == "true"))
                {
                    string sql = "";
                    // A single member ID and a comma list are handled the same way; each member
                    // gets its own guarded insert block.
                    if (Member.IndexOf(',') != -1)
                    {
                        string[] array = System.Text.RegularExpressions.Regex.Split(Member, ",", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        for (var i = 0; i < array.Length; i++)
                        {
                            // Each block skips a member who is the customer's FToUser or is
                            // already in crm_CustomerTeam for @CustomerID, and otherwise inserts
                            // that member with FPower = AssignAuthority. Example: Member "5,7"
                            // with owner 5 inserts only 7.
                            sql += "  \r\n" +
                            "if((" + array[i] + "<>(select FToUser from crm_Customer where FID=@CustomerID)) and (select COUNT(1) from crm_CustomerTeam where FID=@CustomerID and FUserID=" + array[i] + " )<1)    \r\n" +
                                "    insert into crm_CustomerTeam(FID,FUserID,FPower) values(@CustomerID,'" + array[i] + "','" + AssignAuthority.ToString() + "')  " + Environment.NewLine;
                        }
                    }
                    else
                    {
                        sql += "   \r\n" +
                         "if((" + Member + "<>(select FToUser from crm_Customer where FID=@CustomerID)) and (select COUNT(1) from crm_CustomerTeam where FID=@CustomerID and FUserID=" + Member + " )<1)    \r\n" +
                            "    insert into crm_CustomerTeam(FID,FUserID,FPower) values(@CustomerID,'" + Member + "','" + AssignAuthority.ToString() + "')  " + Environment.NewLine;

                    }
                    // The trailing SELECT counts the listed members now on the team. Members who
                    // were already there also count, so a count above zero does not prove a row
                    // was inserted. Example: Member "7" already present gives count 1 and "操作成功".
                    sql +=
                        "     \r\n" +
                        "	select count(1) from crm_CustomerTeam where FID=@CustomerID and FUserID in(" + Member + ")\r\n";
                    SqlParameter[] parameters = { new SqlParameter("@CustomerID", CustomerID), new SqlParameter("@ActionUser", ActionUser) };

                    // The batch runs outside the try below, so a SQL error here propagates to the
                    // caller instead of becoming result text.
                    DataSet dsResult = sqlHelper.GetDataSet(sql, parameters);

                    try
                    {
                        BackResult.Result = "添加客户团队成员：" + (Convert.ToInt32(dsResult.Tables[0].Rows[0][0].ToString()) > 0 ? "操作成功" : "操作失败") + "，";

                        // The cascade to contacts and the sales lead runs only when the count is
                        // above zero.
                        if (Convert.ToInt32(dsResult.Tables[0].Rows[0][0]) > 0)
                        {
                            //添加子级联系人
                            if (Contact == "true")
                            {
                                string BackContactID = "";
                                // Collects every contact FEntryID under the customer into
                                // "id1,id2,…," with a trailing comma. The Substring call removes
                                // that comma before the list goes to AddContactTeamMember.
                                DataTable dtContact = sqlHelper.ExecuteQuery(" select distinct FEntryID from crm_CustContact where FID in(" + CustomerID + ")  ", CommandType.Text);
                                for (int i = 0; i < dtContact.Rows.Count; i++)
                                {
                                     BackContactID = BackContactID+ dtContact.Rows[i][0]?.ToString() + ",";
                                }
                                // The child call passes JudgeJurisdiction false, so contact-level
                                // rights are not checked again. Only the presence of "操作成功" in its
                                // JSON decides the reported outcome.
                                if (BackContactID.Length > 0)
                                {
                                    //添加联系人团队成员
                                    string Result = AddContactTeamMember(Member, Convert.ToInt32(ActionUser), BackContactID.Substring(0, BackContactID.Length - 1), ContactAssignAuthority, false);
                                    BackResult.Result = BackResult.Result?.ToString() + "添加联系人团队成员：" + (Result.IndexOf("操作成功") != -1 ? "操作成功" : "操作失败") + "，";
                                }
                                else
                                {
                                    BackResult.Result = BackResult.Result?.ToString() + "添加联系人团队成员：该客户无附属联系人，";
                                }

                            }
                            //如果有销售线索，添加对应销售线索
                            if (SaleLead == "true")
                            {
                                //获取客户对应销售线索组
                                DataTable dtLead = sqlHelper.ExecuteQuery("  select distinct FSaleLead from  crm_Customer where FID=" + CustomerID + "  ", CommandType.Text);
                                // Only the first row's FSaleLead is used, and a customer has at
                                // most one lead here. Null, DBNull or empty text means the
                                // customer has no lead. If the customer row is missing, Rows[0]
                                // throws and the catch below appends the failure text.
                                if (dtLead.Rows[0][0] != null && dtLead.Rows[0][0].ToString() != "" && dtLead.Rows[0][0] != DBNull.Value)
                                {
                                    //添加销售线索团队成员
                                    string Result = AddSaleLeadTeamMember(Member, Convert.ToInt32(ActionUser), Convert.ToInt32(dtLead.Rows[0][0]), SaleLeadAssignAuthority, false);
                                    BackResult.Result = BackResult.Result?.ToString() + "添加销售线索团队成员：" + (Result.IndexOf("操作成功") != -1 ? "操作成功" : "操作失败") + "，";
                                }
                                else
                                {
                                    BackResult.Result = BackResult.Result?.ToString() + "添加销售线索团队成员：该客户无附属销售线索，";
                                }

                            }

                        }
                    }
                    catch (Exception ex)
                    {

                        // Any exception in the cascade appends failure text for both contacts and
                        // the sales lead, after whatever text was already accumulated, even if one
                        // of those steps had already succeeded.
                        BackResult.Result = BackResult.Result?.ToString() + "添加联系人团队成员：失败，";
                        BackResult.Result = BackResult.Result?.ToString() + "添加销售线索团队成员：失败，";
                    }



                    BackResult.Result = BackResult.Result.ToString().Substring(0, BackResult.Result.ToString().Length - 1);
                }
                else
                {
                    // When the user lacks rights, Code stays "ok" and only Result carries
                    // "您无相关权限".
                    BackResult.Result = "您无相关权限";
                }
            }

            return JsonHelper.ToJson(BackResult);
        }

        /// <summary>
        /// 添加联系人团队成员
        /// </summary>
        /// <param name="Member">成员ID</param>
        /// <param name="EntryID">联系人ID</param>
        /// <param name="ActionUser">操作用户</param>
        /// <param name="AssignAuthority">是否分配权限（0：否，1：是）</param>
        /// <param name="JudgeJurisdiction">是否判断权限（true：判断，false：不判断）</param>
        /// <returns></returns>
        public string AddContactTeamMember(string Member, int ActionUser, string EntryID, int AssignAuthority, bool JudgeJurisdiction)
        {
            // Invalid ID text returns "数据异常" without touching the database.
            if (TestIsInt(Member) && IsIdList(Member) && IsIdList(EntryID))
            {
                //判断操作权限   功能负责人/联系人负责人/联系人当前用户/负责人权限
                DataSet DS = QueryActionJurisdiction(EntryID, ActionUser, "联系人");
                // The three flag checks are evaluated before JudgeJurisdiction == false. The
                // rights query therefore always runs and its first rows are always read, even when
                // the check is waived.
                if (DS.Tables[0].Rows[0][0].ToString() == "true" || (DS.Tables[1].Rows[0][0].ToString() == "true" || DS.Tables[2].Rows[0][0].ToString() == "true") || JudgeJurisdiction == false)
                {
                    //拼接添加团队成员语句
                    string sql = "";
                    // Builds one guarded insert for every member × contact pair. Example: Member
                    // "5,7" with EntryID "10,11" yields four blocks: (5,10), (5,11), (7,10) and
                    // (7,11).
                    if (Member.IndexOf(',') != -1)
                    {
                        string[] array = System.Text.RegularExpressions.Regex.Split(Member, ",", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        for (var i = 0; i < array.Length; i++)
                        {


                            // EntryID is split again for every member, so the inner list is
                            // rebuilt on each outer pass.
                            if (EntryID.IndexOf(',') != -1)
                            {
                                string[] array2 = System.Text.RegularExpressions.Regex.Split(EntryID, ",", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                for (var j = 0; j < array2.Length; j++)
                                {


                                    // The guard skips a member who is the contact's FToUser or is
                                    // already in crm_CustContactTeam for that contact; otherwise
                                    // the member is inserted with FPower = AssignAuthority.
                                    sql +=
                                    "  \r\nif((" + array[i] + "<>(select FToUser from crm_CustContact where FEntryID=" + array2[j] + " )) and (select COUNT(1) from crm_CustContactTeam where FID=" + array2[j] + " and FUserID=" + array[i] + " )<1)    \r\n" +
                                        "    insert into crm_CustContactTeam(FID,FUserID,FPower) values(" + array2[j] + "," + array[i] + "," + AssignAuthority.ToString() + ")  " + Environment.NewLine;
                                }
                            }
                            else
                            {
                                sql +=
                             "  \r\nif((" + array[i] + "<>(select FToUser from crm_CustContact where FEntryID=" + EntryID + " )) and (select COUNT(1) from crm_CustContactTeam where FID='" + EntryID + "' and FUserID=" + array[i] + " )<1)    \r\n" +
                                "    insert into crm_CustContactTeam(FID,FUserID,FPower) values('" + EntryID + "'," + array[i] + "," + AssignAuthority.ToString() + ")  " + Environment.NewLine;

                            }
                        }
                    }
                    else
                    {
                        if (EntryID.IndexOf(',') != -1)
                        {
                            string[] array2 = System.Text.RegularExpressions.Regex.Split(EntryID, ",", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            for (var j = 0; j < array2.Length; j++)
                            {

                                sql +=
                                           "  \r\nif((" + Member + "<>(select FToUser from crm_CustContact where FEntryID=" + array2[j] + " )) and (select COUNT(1) from crm_CustContactTeam where FID='" + array2[j] + "' and FUserID=" + Member + " )<1)    \r\n" +
                                               "    insert into crm_CustContactTeam(FID,FUserID,FPower) values('" + array2[j] + "'," + Member + "," + AssignAuthority.ToString() + ")  " + Environment.NewLine;
                            }
                        }
                        else
                        {
                            // Single member and single contact: one guarded insert, with the
                            // contact ID written as a quoted literal.
                            sql += "   \r\n" +
                            "if((" + Member + "<>(select FToUser from crm_CustContact where FEntryID=" + EntryID + " )) and (select COUNT(1) from crm_CustContactTeam where FID='" + EntryID + "' and FUserID=" + Member + " )<1)    \r\n" +
                               "    insert into crm_CustContactTeam(FID,FUserID,FPower) values('" + EntryID + "'," + Member + "," + AssignAuthority.ToString() + ")  " + Environment.NewLine;
                        }
                    }




                    //添加团队成员
                    string sql2 = sql +
                        "  \r\n" +
                        "	select '1' ErrorType\r\n";
                    // The IF/INSERT statements produce no result sets, so the first table returned
                    // is the closing select '1'.
                    SqlParameter[] parameters = { new SqlParameter("@ActionUser", ActionUser) };
                    // Result is therefore always "1" whenever the batch completes. It does not
                    // tell whether any row was inserted, and a SQL error throws from here, outside
                    // the try.
                    string Result = sqlHelper.GetDataSet(sql2, parameters).Tables[0].Rows[0][0].ToString();

                    try
                    {
                        // Convert.ToInt32("1") is 1, so a completed batch always reports "操作成功".
                        // The catch returns the raw text only if that value is not an integer.
                        return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = Convert.ToInt32(Result) > 0 ? "操作成功" : "操作失败" });
                    }
                    catch (Exception ex)
                    {
                        return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = Result });
                    }
                }
                else
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "您无相关权限" });
                }

            }
            else
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "数据异常" });
            }
        }

        /// <summary>
        /// 添加销售线索团队成员
        /// </summary>
        /// <param name="Member">成员ID</param>
        /// <param name="LeadID">销售线索ID</param>
        /// <param name="ActionUser">操作用户</param>
        /// <param name="AssignAuthority">是否分配权限（0：否，1：是）</param>
        /// <param name="JudgeJurisdiction">是否判断权限（true：判断，false：不判断）</param>
        /// <returns></returns>
        public string AddSaleLeadTeamMember(string Member, int ActionUser, int LeadID, int AssignAuthority, bool JudgeJurisdiction)
        {
            // Only IsIdList is applied to Member here; the contact and customer variants also call
            // TestIsInt.
            if (!IsIdList(Member))
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "数据异常" });
            }
            // QueryActionJurisdiction always runs. The user is rejected only when
            // JudgeJurisdiction is true and none of the three flags is "true".
            DataSet DS = QueryActionJurisdiction(LeadID.ToString(), ActionUser, "销售线索");
            if (JudgeJurisdiction && DS.Tables[0].Rows[0][0].ToString() != "true" && DS.Tables[1].Rows[0][0].ToString() != "true" && DS.Tables[2].Rows[0][0].ToString() != "true")
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "您无相关权限" });
            }

            string sql = "";
            // Uses the same per-member guard as the other add methods, checking crm_SaleLead's
            // FToUser and crm_SaleLeadTeam. LeadID is bound through @LeadID, not concatenated.
            if (Member.IndexOf(',') != -1)
            {
                string[] array = System.Text.RegularExpressions.Regex.Split(Member, ",", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                for (var i = 0; i < array.Length; i++)
                {
                    sql += "  \r\n" +
                    "if((" + array[i] + "<>(select FToUser from crm_SaleLead where FID=@LeadID)) and (select COUNT(1) from crm_SaleLeadTeam where FID=@LeadID and FUserID=" + array[i] + " )<1)    \r\n" +
                        "    insert into crm_SaleLeadTeam(FID,FUserID,FPower) values(@LeadID," + array[i] + "," + AssignAuthority.ToString() + ")  " + Environment.NewLine;
                }
            }
            else
            {
                sql += "   \r\n" +
                "if((" + Member + "<>(select FToUser from crm_SaleLead where FID=@LeadID)) and (select COUNT(1) from crm_SaleLeadTeam where FID=@LeadID and FUserID=" + Member + " )<1)    \r\n" +
                    "    insert into crm_SaleLeadTeam(FID,FUserID,FPower) values(@LeadID," + Member + "," + AssignAuthority.ToString() + ")  " + Environment.NewLine;

            }

            // The constant select ends the batch, so the outcome below depends only on the batch
            // completing without error.
            sql +=
                Environment.NewLine +
                "     \r\n" +
                    "	select '1' ErrorType  ";
            SqlParameter[] parameters = { new SqlParameter("@LeadID", LeadID), new SqlParameter("@ActionUser", ActionUser) };
            // Reads that constant "1". A SQL error throws from here before the try is reached.
            string Result = sqlHelper.GetDataSet(sql, parameters).Tables[0].Rows[0][0].ToString();

            try
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.ok.ToString(), Result = Convert.ToInt32(Result) > 0 ? "操作成功" : "操作失败" });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = Result });
            }
        }


        #endregion

        #region 移除团队成员  RemoveCustomerTeamMember/RemoveContactTeamMember/RemoveSaleLeadTeamMember
        /// <summary>
        /// 移除客户团队成员
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <param name="Member"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public string RemoveCustomerTeamMember(string CustomerID, string Member, int UserID, string Contact, string SaleLead)
        {
            // Both ID strings must be digit lists. Unlike the add path, invalid input returns Code
            // showMessage with "数据异常".
            if (!IsIdList(CustomerID) || !IsIdList(Member))
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "数据异常" });
            }
            // There is no JudgeJurisdiction parameter here, so the customer-level rights check
            // always applies.
            DataSet DS = QueryActionJurisdiction(CustomerID, UserID, "客户");
            if (DS.Tables[0].Rows[0][0].ToString() != "true" && DS.Tables[1].Rows[0][0].ToString() != "true" && DS.Tables[2].Rows[0][0].ToString() != "true")
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "您无相关权限" });
            }

            // Deletes the listed members from the customer's team, then selects '1' whatever the
            // number of deleted rows.
            string sql = @"
delete from crm_CustomerTeam where FID=@CustomerID and FUserID in(" + Member + @") 
select '1' ErrorType    
";
            SqlParameter[] parameters = { new SqlParameter("@CustomerID", CustomerID), new SqlParameter("@UserID", UserID) };

            #region 联系人
            //如果影响联系人   则获取ID
            string LinkmanID = "";
            // Contact IDs are collected before the delete runs; the list keeps a trailing comma
            // that is stripped when it is passed on.
            if (Contact == "true")
            {
                DataTable dt = sqlHelper.ExecuteQuery(" select distinct FEntryID from crm_CustContact where FID in(" + CustomerID + ")  ", CommandType.Text);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    LinkmanID = LinkmanID + dt.Rows[i][0]?.ToString() + ",";
                }
            }
            #endregion
            #region 销售线索
            //如果影响销售线索   则获取ID
            string LeadID = "";
            if (SaleLead == "true")
            {
                // Looks up the customer's sales lead; LeadID stays "" when none is set.
                DataTable dt2 = sqlHelper.ExecuteQuery("  select distinct FSaleLead from  crm_Customer where FID=" + CustomerID + "  ", CommandType.Text);
                if (dt2.Rows[0][0] != null && dt2.Rows[0][0].ToString() != "" && dt2.Rows[0][0] != DBNull.Value)
                {
                    LeadID = dt2.Rows[0][0].ToString();
                }

            }
            #endregion

            // The delete runs outside any try, so a SQL error propagates to the caller.
            DataSet dsResultCustomer = sqlHelper.GetDataSet(sql, parameters);
            string deleteCustomerResult = dsResultCustomer.Tables[0].Rows[0][0].ToString();
            string BackCustomerResult = "";
            try
            {
                // deleteCustomerResult is the constant "1", so this part reads "操作成功" whenever the
                // batch completed.
                BackCustomerResult = "客户团队成员：" + (Convert.ToInt32(deleteCustomerResult) > 0 ? "操作成功" : "操作失败") + "，";

            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = deleteCustomerResult });
            }


            try
            {
                // Because that value is "1", the cascade runs whenever the delete batch completed.
                // Both child calls pass JudgeJurisdiction false and are judged by searching their
                // JSON for "操作成功".
                if (Convert.ToInt32(dsResultCustomer.Tables[0].Rows[0][0]) > 0)
                {
                    #region 联系人
                    //是否影响联系人
                    if (Contact == "true" && LinkmanID.Length > 0)
                    {
                        //是否联系人能删除成功
                        if (RemoveContactTeamMember(LinkmanID.Substring(0, LinkmanID.Length - 1), Member, UserID, false).IndexOf("操作成功") != -1)
                        {
                            BackCustomerResult += "联系人团队成员：操作成功，";
                        }
                        else
                        {
                            BackCustomerResult += "联系人团队成员：操作失败，";
                        }
                    }
                    #endregion
                    #region 销售线索
                    // LeadID is "" when SaleLead was not "true" or the customer has no lead; the
                    // lead step is then skipped.
                    if (SaleLead == "true" && LeadID != "")
                    {
                        //是否销售线索能删除成功
                        if (RemoveSaleLeadTeamMember(Convert.ToInt32(LeadID), Member, UserID, false).IndexOf("操作成功") != -1)
                        {
                            BackCustomerResult += "销售线索团队成员：操作成功，";
                        }
                        else
                        {
                            BackCustomerResult += "销售线索团队成员：操作失败，";
                        }
                    }
                    #endregion
                }



                // Unlike AddCustomerTeamMember, the trailing "，" is left on the Result text.
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.ok.ToString(), Result = BackCustomerResult });
            }
            catch (Exception ex)
            {
                // An exception during the cascade replaces all accumulated text with the exception
                // message.
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = ex.Message });
            }
        }

        /// <summary>
        /// 移除联系人团队成员
        /// </summary>
        /// <param name="EntryID">联系人ID（多个逗号分隔）</param>
        /// <param name="Member">成员ID（多个逗号分隔）</param>
        /// <param name="UserID">当前用户</param>
        /// <param name="JudgeJurisdiction">是否判断权限（true：判断，false：不判断）</param>
        /// <returns></returns>
        public string RemoveContactTeamMember(string EntryID, string Member, int UserID, bool JudgeJurisdiction)
        {
            // Both lists must be digit lists; otherwise "数据异常" is returned.
            if (!IsIdList(EntryID) || !IsIdList(Member))
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "数据异常" });
            }

            string sql = string.Empty;

            // For a single contact, the rights test runs inside the batch using
            // @JudgeJurisdiction. If it fails, the batch selects '无操作权限'. That text fails
            // Convert.ToInt32 below and is returned as the showMessage Result.
            if (EntryID.IndexOf(',') == -1)
            {
                //删除操作人自身需要判断权限
                sql = @"
if @JudgeJurisdiction=1 and (select count(1) from crm_CustContact where FToUser=@UserID and FEntryID=@EntryID)<1 and (select COUNT(1) from crm_CustContactTeam where FUserID=@UserID and FID=@EntryID and FPower=1)<1         
	select '无操作权限' ErrorType   
else    
begin   
    delete from crm_CustContactTeam where FID=@EntryID and FUserID in(" + Member + @") 
	select '1' ErrorType    
end 
--and((select count(1) from crm_CustContact where FToUser=@UserID and FEntryID=@EntryID)>0 or (select COUNT(1) from crm_CustContactTeam where FUserID=@UserID and FID=@EntryID and FPower=1)>0)";
            }
            else
            {
                // For several contacts, rights are checked in C# over the whole ID list, and only
                // when JudgeJurisdiction is true.
                DataSet DS = QueryActionJurisdiction(EntryID, UserID, "联系人");
                if (JudgeJurisdiction && DS.Tables[0].Rows[0][0].ToString() != "true" && DS.Tables[1].Rows[0][0].ToString() != "true" && DS.Tables[2].Rows[0][0].ToString() != "true")
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "无操作权限" });
                }
                // One statement deletes every listed member from every listed contact, followed by
                // the constant select.
                sql = " delete from crm_CustContactTeam where FID in(" + EntryID + ") and FUserID in(" + Member + @")  
	                        select '1' ErrorType    
";
            }
            // Both SQL forms receive the same parameters. The bool is sent as a bit, so true
            // compares equal to 1 in the single-contact batch.
            SqlParameter[] parameters = { new SqlParameter("@EntryID", EntryID), new SqlParameter("@UserID", UserID), new SqlParameter("@JudgeJurisdiction", JudgeJurisdiction) };
            string Result = sqlHelper.GetDataSet(sql, parameters).Tables[0].Rows[0][0].ToString();

            try
            {
                // "1" reports "操作成功"; any non-numeric text, such as the permission message, falls
                // to the catch.
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.ok.ToString(), Result = Convert.ToInt32(Result) > 0 ? "操作成功" : "操作失败" });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = Result });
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


            // Member must pass both TestIsInt and IsIdList; otherwise "数据异常" is returned.
            if (TestIsInt(Member) && IsIdList(Member))
            {
                DataSet DS = QueryActionJurisdiction(Sale.ToString(), UserID, "销售线索");
                // The rights query always runs, but its flags can reject the call only when
                // JudgeJurisdiction is true.
                if (JudgeJurisdiction && DS.Tables[0].Rows[0][0].ToString() != "true" && DS.Tables[1].Rows[0][0].ToString() != "true" && DS.Tables[2].Rows[0][0].ToString() != "true")
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "您无相关权限" });
                }
                // Deletes the listed members from the lead's team; the lead ID is bound as @Sale.
                string sql = @"
delete from crm_SaleLeadTeam where FID=@Sale and FUserID in(" + Member + @") 
select '1' ErrorType    
";
                SqlParameter[] parameters = { new SqlParameter("@Sale", Sale), new SqlParameter("@UserID", UserID) };

                // The constant '1' is read back, so any batch that completes counts as "操作成功".
                string Result = sqlHelper.GetDataSet(sql, parameters).Tables[0].Rows[0][0].ToString();

                try
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.ok.ToString(), Result = Convert.ToInt32(Result) > 0 ? "操作成功" : "操作失败" });
                }
                catch (Exception ex)
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = Result });
                }
            }
            else
            {
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "数据异常" });
            }
        }
        #endregion

        #region 回访记录 FollowUpRecord
        /// <summary>
        /// 回访记录
        /// </summary>
        /// <param name="Page">页码</param>
        /// <param name="FUserID">查看工作圈人员</param>
        /// <param name="ID">查看回访人员</param>
        /// <param name="Type">客户/销售线索/联系人</param>
        /// <returns></returns>
        public string FollowUpRecord(int Page, string FUserID, string ID, string Type)
        {
            ApiResult BackResult = new ApiResult();
            try
            {
                // Turns the 1-based page into a 0-based page. Page 0 stays 0, so pages 0 and 1
                // both return the first ten rows.
                if (Page != 0)
                {
                    Page = Page - 1;
                }
                #region 查询对应回访记录

                string Where = "";
                // Type picks which joined table's key is compared with @FID. An unknown Type
                // leaves Where empty, so every work-circle row is listed.
                switch (Type)
                {
                    case "客户":
                        Where = " where tc.FID=@FID ";
                        break;
                    case "销售线索":
                        Where = " where ts.FID=@FID ";
                        break;
                    case "联系人":
                        Where = " where tco.FEntryID=@FID ";
                        break;
                    default:
                        break;

                }



                // Drops a leftover #table from earlier in the same session, because SELECT INTO
                // below fails if the table already exists.
                string sql = @"if object_id('tempdb..#table') is not null Begin " + Environment.NewLine + @"
                    drop table #table " + Environment.NewLine + @"
                    End " + Environment.NewLine;
                // Fills #table with work-circle rows and viewer-specific values for @FUserID:
                // FIsLike, IsCollection, top-level comment count (FReplyID null), IsDelete when
                // the viewer is the author, and num, numbered by FDateTime descending. t4 supplies
                // the forwarded post. Each visit-object join applies only for its own FVisitType
                // value.
                sql += @"
select tt.*,tc.FName FCustomerName,tc.FNumber FCustomerNumber,ts.FName FSaleleadName,ts.FNumber FSaleleadNumber,t2.FName,t3.FHeadPortraitUrl,
t4.FName FForwardUserName,t4.FContent FForwardContent,t4.FAddress FForwardAddress,t4.FLongitude FForwardLongitude,t4.FLatitude FForwardLatitude,t4.FHeadPortraitUrl FForwardUserHeadPortraitUrl,
(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID and FUserID=@FUserID) FIsLike,
(select count(1) from crm_Collection cc where FWorkCircleID=tt.FID and cc.FUserID=@FUserID) IsCollection,
(select count(1) from crm_WorkCircleComment t1 where t1.FWorkCircleID=tt.FID  and FReplyID is null ) FCommentNum,
(select count(1) from crm_WorkCircle cw where cw.FUserID=@FUserID and FID=tt.FID) IsDelete,
ROW_NUMBER()over(order by tt.FDateTime desc) num 
into #table from  crm_WorkCircle tt 
left join t_User t2 on tt.FUserID=t2.FID  
left join crm_User t3 on tt.FUserID=t3.FID 
left join (select t1.FID,t1.FContent,t1.FAddress,t1.FLongitude,t1.FLatitude,t2.FName,t3.FHeadPortraitUrl from crm_WorkCircle t1 left join t_User t2 on t1.FUserID=t2.FID left join crm_User t3 on t1.FUserID =t3.FID) t4 on tt.FForwardID=t4.FID 
left join crm_Customer tc on tt.FvisitObject=tc.FID and tt.FVisitType=53 
left join crm_SaleLead ts on tt.FvisitObject=ts.FID and tt.FVisitType=56
left join crm_CustContact tco on tt.FvisitObject=tco.FEntryID and tt.FVisitType=54 
" + Where + @"  ";


                // Returns the page rows, meaning up to ten rows with num greater than @SkipNum.
                sql += @" select top 10 * from #table where num>@SkipNum ";
                // Adds three more result sets after the page: a single placeholder value, then
                // attachments, then images. The EXISTS test matches any #table row past @SkipNum
                // whose FID or FForwardID equals the item's FWorkCircleID.
                sql += Environment.NewLine + @"
select '占位'
--查询附件 
select * from crm_EnclosurePath t1 where exists(select top 10 FID from #table where (FID=t1.FWorkCircleID or FForwardID=t1.FWorkCircleID) and num>@SkipNum) 
--查询图片路径  
select * from crm_ImagePath t1 where exists(select top 10 FID from #table where (FID=t1.FWorkCircleID or FForwardID=t1.FWorkCircleID) and num>@SkipNum) 
drop table #table ";

                // @SkipNum is 10 * Page. Example: Page 3 becomes 2, giving SkipNum 20 and rows
                // with num 21–30.
                SqlParameter[] parameters = { new SqlParameter("@FID", ID), new SqlParameter("@FUserID", FUserID), new SqlParameter("@SkipNum", 10 * Page) };
                DataSet dsResult = sqlHelper.GetDataSet(sql, parameters);

                BackResult.Code = ApiResultCode.ok.ToString();
                // Result holds the already serialized output of AssembleWorkCircle, which is
                // serialized again with the whole ApiResult at the end.
                BackResult.Result = JsonHelper.ToJson(AssembleWorkCircle(dsResult));





                #endregion
            }
            catch (Exception ex)
            {
                // Any failure while building or running the query returns showMessage with the
                // exception message.
                BackResult.Code = ApiResultCode.showMessage.ToString();
                BackResult.Result = ex.Message;
            }

            return JsonHelper.ToJson(BackResult);



        }

        #endregion

        #region 查询是否作废 QueryIsBan
        /// <summary>
        /// 查询是否作废
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="ID">查询ID</param>
        /// <returns>true：已作废，false：未作废</returns>
        public bool QueryIsBan(string TableName, string ID)
        {
            // Only these three table names are accepted. Any other name returns false without a
            // query, so TableName reaches the SQL text only as one of them.
            if (TableName != "crm_Customer" && TableName != "crm_SaleLead" && TableName != "crm_CustContact")
                return false;
            // Example: crm_CustContact with ID "12" queries FEntryID=@ID and FBan=1; the other two
            // tables use FID.
            string sql = "select count(1) from " + TableName + " where " + (TableName == "crm_CustContact" ? "FEntryID" : "FID") + "=@ID and FBan=1";
            SqlParameter[] parameters = { new SqlParameter("@ID", ID) };
            // Any matching banned row makes the record count as discarded.
            if (sqlHelper.ExecuteScalar(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }
        #endregion
        /// <summary>
        /// 普通分配模块查询分配到的 会员负责【个数】 以及 【对应公海的】
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="ID"></param>
        /// <param name="ToUser"></param>
        /// <returns></returns>
        public string QuerySeaMemberAndCount(string TableName, string ID, string ToUser)
        {
            //验证是否作废
            if (!QueryIsBan(TableName, ID))
            {
                // Only customers and sales leads map to a sea table. crm_CustContact and any other
                // name get "", which leads to "数据异常" below.
                string TableNameSea = TableName == "crm_Customer" ? "crm_CustomerSea" : TableName == "crm_SaleLead" ? "crm_SaleLeadSea" : "";
                string TableNameSeaLeaguer = TableName == "crm_Customer" ? "crm_CustomerSeaLeaguerUser" : TableName == "crm_SaleLead" ? "crm_SaleLeadSeaLeaguerUser" : "";
                string SeaField = TableName == "crm_Customer" ? "FToSeaID" : TableName == "crm_SaleLead" ? "FToSeaID" : "";
                if (TableNameSea == "" || TableNameSeaLeaguer == "" || SeaField == "")
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "数据异常" });
                }

                //通过当前ID进行查找，是否属于客户/销售线索/联系人对应的公海模式下的公海成员
                //如果不是，返回不允许添加
                //如果是 ，则执行第二个查询，通过所属公海，统计接收个体已负责数量。 如果已负责数量大于 （目标负责数量-1），则提示超出保有量，不允许添加 
                //因为目前对付数量都默认一个，所有统一为大于0
                string sql = @"

--1：判断接收用户是否客户对应的公海池成员，不是则不允许操作 
select FName=STUFF((SELECT '、'+FName FROM
(
	select t2.FName 
	from " + TableName + @" tt
	left join " + TableNameSeaLeaguer+ @" t1 on tt." + SeaField + @"=t1.FID and t1.FUserID=@ToUser
	left join " + TableNameSea + @" t2 on tt." + SeaField + @"=t2.FID
	where  isnull(tt." + SeaField + @",0)>0 and tt.FID=@ID and isnull(t1.FID,0)=0
)ss FOR XML PATH('')), 1, 1, '') 

--2：判断接收用户的对应公海池的保有量，超出不允许操作
select * from
(
	--查询客户对应公海的最大保有量和即将增量
	select " + SeaField + @",max(t2.FMax)FMax,max(t2.FName)FName,COUNT(1) as addQty 
	from " + TableName + @" tt
	left join " + TableNameSea + @" t2 on tt." + SeaField + @"=t2.FID
	where  isnull(tt." + SeaField + @",0)>0 and tt.FID=@ID 
	and t2.FMax>0 --最大保有量需>0
	group by " + SeaField + @" 
) tt
inner join
(
	select " + SeaField + @" FSeaId ,COUNT(1) Qty 
	from " + TableName + @" where FToUser=@ToUser and isnull(" + SeaField + @",0)>0
	group by " + SeaField + @"
) t1 on tt."+ SeaField + @"=t1.FSeaId and t1.Qty+tt.addQty>tt.FMax 
";
                // The first result set uses STUFF with FOR XML PATH to join with '、' the names of
                // seas the record belongs to in which ToUser is not a member; it is NULL when
                // there are none. The second lists seas with FMax > 0 where ToUser's owned count
                // Qty plus addQty exceeds FMax. Example: FMax 5 and Qty 5 gives 5+1>5, a row; Qty
                // 4 gives 5, no row.
                SqlParameter[] parameters = { new SqlParameter("@ID", ID), new SqlParameter("@ToUser", ToUser) };
                try
                {
                    DataSet ds = sqlHelper.GetDataSet(sql, parameters);

                    // A non-null first cell means ToUser is outside at least one of the record's
                    // seas.
                    if (ds.Tables[0].Rows[0][0] !=  DBNull.Value)
                    {
                        return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "所选用户不属于 " + ds.Tables[0].Rows[0][0]?.ToString() + " 成员" });
                    }
                    else if (ds.Tables[1].Rows.Count > 0)
                    {
                        DataTable dtBan = ds.Tables[1];

                        string Result = "";
                        for (int i = 0; i < dtBan.Rows.Count; i++)
                        {
                            // Adds one message per over-limit sea, with the sea name, ToUser's
                            // current count Qty and the limit FMax; addQty is not included in the
                            // count shown.
                            Result =Result+ (TableName == "crm_Customer" ? "客户" : TableName == "crm_SaleLead" ? "线索" : "联系人") + "所属" + dtBan.Rows[i]["FName"]?.ToString() + "，已负责数量 " + dtBan.Rows[i]["Qty"]?.ToString() + " ,所属公海负责上限 " + dtBan.Rows[i]["FMax"]?.ToString() + " 已超出负责上限;";
                        }

                        return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = Result });

                    }
                    // null means both checks passed, so callers must treat a null return as
                    // permission to proceed.
                    return null;

                }
                catch (Exception ex)
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = ex.Message });
                }
            }
            else
            {
                // Reached when QueryIsBan found the record discarded; the wording depends on the
                // table.
                return JsonHelper.ToJson(new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "该" + (TableName == "crm_Customer" ? "客户" : TableName == "crm_SaleLead" ? "线索" : "联系人") + "已作废" });
            }
        }

        #region 查询当前用户是否对传入ID的客户/销售线索/联系人有操作权限QueryUserActionJurisdictionService
        /// <summary>
        /// 查询当前用户是否对传入ID的客户/销售线索/联系人有操作权限
        /// </summary>
        /// <param name="ID">ID</param>
        /// <param name="ActionUser">当前用户</param>
        /// <param name="TableName">客户：crm_Customer，销售线索：crm_SaleLead，联系人：crm_CustContact</param>
        /// <returns>Code=ok，有权限；Code=showMessage,无权限，代表myMessage</returns>
        public ApiResult QueryUserActionJurisdictionService(string ID, int ActionUser, string TableName)
        {

            //判断查询
            if (!TestIsInt(ID) || !IsIdList(ID))
            {
                // Rejects ID text that fails TestIsInt or IsIdList before any database access.
                return new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "参数异常" };
            }
            //判断作废
            if (QueryIsBan(TableName, ID))
            {
                // A discarded record is refused before ownership is checked.
                return new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "该" + (TableName == "crm_Customer" ? "客户" : TableName == "crm_SaleLead" ? "线索" : "联系人") + "已作废,无法进行操作" };
            }
            string sql = @"
select distinct 
";
            // Builds the same query shape for each table: the record left-joined to its team
            // table, filtered by @ID.
            if (TableName == "crm_Customer")
            {
                sql += " t1.FID from crm_Customer t1 left join crm_CustomerTeam t2 on t2.FID=t1.FID where t1.FID=@ID ";
            }
            else if (TableName == "crm_SaleLead")
            {
                sql += " t1.FID from crm_SaleLead t1 left join crm_SaleLeadTeam t2 on t2.FID=t1.FID where t1.FID=@ID ";
            }
            else if (TableName == "crm_CustContact" || TableName == "")
            {
                // An empty TableName is treated as contacts. QueryIsBan returned false for ""
                // without querying, so the ban check does not apply in that case.
                sql += " t1.FEntryID from crm_CustContact t1 left join crm_CustContactTeam t2 on t2.FID=t1.FEntryID where t1.FEntryID=@ID ";
            }
            else
            {
                return new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "参数异常" };
            }
            // The user qualifies as the record's FToUser or as a team member with FPower=1. A team
            // member with FPower=0 does not qualify.
            sql += " and (t1.FToUser=@ActionUser or (t2.FPower=1 and t2.FUserID=@ActionUser)) ";
            SqlParameter[] parameters = { new SqlParameter("@ID", ID), new SqlParameter("@ActionUser", ActionUser) };
            // Any returned row grants rights; DISTINCT keeps several team rows down to one row per
            // record.
            if (sqlHelper.GetDataSet(sql, parameters).Tables[0].Rows.Count > 0)
            {
                return new ApiResult() { Code = ApiResultCode.ok.ToString(), Result = "有权限" };
            }
            else
            {

                return new ApiResult() { Code = ApiResultCode.showMessage.ToString(), Result = "您没有操作权限" };
            }
        }
        #endregion

        /// <summary>
        /// 判断是否为逗号分隔的数字ID
        /// </summary>
        /// <param name="value">ID（多个逗号分隔）</param>
        /// <returns></returns>
        private static bool IsIdList(string value)
        {
            // Accepts one or more digit runs separated by commas, with optional whitespace around
            // each item. "1, 2 ,3" passes; "", "1,,2", "1," and "-1" fail. Without
            // RegexOptions.ECMAScript, \d also matches non-ASCII decimal digits.
            return !string.IsNullOrEmpty(value) && System.Text.RegularExpressions.Regex.IsMatch(value, @"^\s*\d+\s*(,\s*\d+\s*)*$");
        }
    }
}
