/*
 * Carries out bulk CRM record actions for customers, contacts, sale leads and their sea pools:
 * delete, transfer, return to pool, discard, and adding, editing, disabling or restoring team
 * members. The FBillID key selects the tables and statements for each action. Each action first
 * reduces its incoming comma-separated ID list with ToSafeIdList, then runs status or permission
 * checks that answer "OK" on success and any other text as the refusal returned to the caller. It
 * then gathers SQL statements into a dictionary keyed by a fresh Guid array and hands the batch to
 * sqlHelper.ExecuteSqlTranParas, or to UpdateToUser for transfers, returning that result string
 * as-is. Methods that interpolate Table, SeaTable or TeamTable call SetBillTableName before doing
 * so.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using DorveLio.Module;
using Newtonsoft.Json;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// 删除
        /// </summary>
        private string Delete(int FBillID, int FUserID, string JsonData, string FIDs)
        {
            // Deletes the selected records of one bill type plus their dependent rows, returning
            // "OK" or a refusal message. IDs are reduced to integer tokens first since the same
            // string is interpolated into every IN (...) clause below; e.g. "3,abc,5" becomes
            // "3,5".
            FIDs = ToSafeIdList(FIDs);
            // Keys are new object arrays holding a fresh Guid and the SQL, so each statement gets
            // its own entry even if two statements were identical; a null value means the
            // statement takes no parameters.
            Dictionary<object[], SqlParameter[]> listSql = new Dictionary<object[], SqlParameter[]>();
            string sql = "";
            //删除时检查服务关联
            if (FBillID == Convert.ToInt32(EnumBillKey.CRM_Customer))
            {
                // A customer referenced by any service request, either as the served customer or
                // as the requesting customer, blocks the whole delete before any permission check
                // runs.
                sql = $@"select count(1) from crm_WorkServiceReq where FServiceCustID in({FIDs}) or FReqCustID in({FIDs})";
                if (sqlHelper.ExecuteScalar(sql) > 0) return "该客户在服务工单中有服务记录，不能删除";
            }

            // Ordinary bills go through the FDelete permission check. The two sea bills skip it
            // and instead call SetBillTableName with the matching non-sea key (customer or sale
            // lead), so the sea queries below read Table and SeaTable after that call.
            if (FBillID != Convert.ToInt32(EnumBillKey.CRM_CustomerSea) && FBillID != Convert.ToInt32(EnumBillKey.CRM_SaleLeadSea))
            {
                string status = Is_QEDT_PowerStatus(FBillID, FUserID, "FDelete", FIDs.ToString());
                if (status != "OK") return status;
            }
            else if (FBillID == Convert.ToInt32(EnumBillKey.CRM_CustomerSea))
            {
                SetBillTableName((int)EnumBillKey.CRM_Customer);
            }
            else
            {
                SetBillTableName((int)EnumBillKey.CRM_SaleLead);
            }

            //线索公海、客户公海(本级及下级)树形列表,检查是否有客户，有就不能删除
            if (FBillID == Convert.ToInt32(EnumBillKey.CRM_CustomerSea) || FBillID == Convert.ToInt32(EnumBillKey.CRM_SaleLeadSea))
            {
                // The recursive CTE collects each selected sea and all its descendant seas via
                // FParentID. Any of them referenced by a row's FToSeaID in Table contributes its
                // name, FOR XML PATH joins the names with '、', and STUFF trims the leading
                // separator. With no such seas the result is NULL.
                sql = $@"
                --所选公海的本级及下级
                ;WITH T
                AS( 
                    SELECT FID,FParentID,FName from {SeaTable} where FID in({FIDs})
                    UNION ALL
                    SELECT U.FID,U.FParentID,U.FName
                    FROM {SeaTable} U INNER JOIN T ON U.FParentID = T.FID
                )
			    select FName=STUFF((SELECT '、'+FName FROM
                (
				    select distinct T.FName from T
				    left join {Table} t2 on T.FID=t2.FToSeaID
				    where isnull(t2.FID,0)!=0
                )xx FOR XML PATH('')), 1, 1, '')
                ";
                DataTable dt_cust = sqlHelper.ExecuteQuery(sql);
                // A NULL result arrives as DBNull, which is not null but prints as "", so the
                // delete stops only when at least one sea in the subtree is still referenced, and
                // the message lists those names.
                if (dt_cust.Rows[0]["FName"] != null && dt_cust.Rows[0]["FName"].ToString() != "") return "所选公海的本级及下级公海中（" + dt_cust.Rows[0]["FName"]?.ToString() + "）存在客户，无法进行删除";

                // Same recursion, now returning every sea ID in the subtree as a comma list.
                sql = $@"
			    --所选公海的本级及下级
			    ;WITH T
			    AS( 
				    SELECT FID,FParentID,FName from {SeaTable} where FID in({FIDs})
				    UNION ALL
				    SELECT U.FID,U.FParentID,U.FName
				    FROM {SeaTable} U INNER JOIN T ON U.FParentID = T.FID
			    )
				
			    select FID=STUFF((SELECT ','+CONVERT(nvarchar(10),FID) FROM
                (
				    select distinct T.FID from T
                )xx FOR XML PATH('')), 1, 1, '')
                ";
                // FIDs is widened here from the selected seas to the whole subtree, so the later
                // statements, the work-circle cleanup and the operation log all act on descendants
                // too. For example, selecting sea 5 whose child is 7 and grandchild is 9 yields
                // "5,7,9", in no set order.
                FIDs = sqlHelper.ExecuteQuery(sql).Rows[0]["FID"].ToString();
            }

            if (FBillID == Convert.ToInt32(EnumBillKey.CRM_Customer))
            {
                // A customer delete also removes its team rows, its contacts (matched on contact
                // FID as the customer key) with their team rows, and its product usage. Sale leads
                // are detached by nulling FCustomerID rather than deleted. The contact-team
                // statement is queued before the contact delete because it finds contact FEntryID
                // values through crm_CustContact.
                sql = $"delete crm_Customer where FID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $"delete crm_CustomerTeam where FID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $"delete crm_CustContactTeam where FID in(select FEntryID from crm_CustContact where FID in({FIDs}))";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $"delete crm_CustContact where FID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $"delete crm_CustProductUsage where FCustID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);

                sql = $"update crm_SaleLead set FCustomerID=null where FCustomerID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            }
            else if (FBillID == Convert.ToInt32(EnumBillKey.CRM_CustContact))
            {
                // For contacts the selected IDs are FEntryID values, the contact's own key, and
                // crm_CustContactTeam.FID stores that same entry ID.
                sql = $"delete crm_CustContact where FEntryID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $"delete crm_CustContactTeam where FID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            }
            else if (FBillID == Convert.ToInt32(EnumBillKey.CRM_SaleLead))
            {
                sql = $"delete crm_SaleLead where FID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $"delete crm_SaleLeadTeam where FID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            }
            else if (FBillID == Convert.ToInt32(EnumBillKey.CRM_SaleLeadSea))
            {
                // A sea delete removes the sea rows with their manager and member user rows, then
                // nulls FToSeaID on sale leads that pointed at any of them.
                sql = $" delete from crm_SaleLeadSea where FID in({FIDs}) ";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $" delete from crm_SaleLeadSeaManageUser where FID in({FIDs}) ";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $" delete from crm_SaleLeadSeaLeaguerUser where FID in({FIDs}) ";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $" update crm_SaleLead set FToSeaID=null where FToSeaID in({FIDs}) ";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            }
            else if (FBillID == Convert.ToInt32(EnumBillKey.CRM_CustomerSea))
            {
                // Same pattern for customer seas, detaching customers whose FToSeaID is in the
                // widened list.
                sql = $" delete from crm_CustomerSea where FID in({FIDs}) ";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $" delete from crm_CustomerSeaManageUser where FID in({FIDs}) ";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $" delete from crm_CustomerSeaLeaguerUser where FID in({FIDs}) ";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $" update crm_Customer set FToSeaID=null where FToSeaID in({FIDs}) ";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            }
            else
            {
                // Any other bill key ends here, before anything is logged or executed.
                return "参数错误";
            }
            // Work-circle entries whose FvisitObject is among the IDs are gathered into temp table
            // #cid, then removed together with their comments, likes, collections, attachments,
            // images and messages. FVisitType is 0 for sale leads, 1 for customers and -1 for
            // every other bill. Any existing #cid is dropped first so a leftover from the same
            // session does not break SELECT INTO.
            sql = $@"
                if object_id('tempdb..#cid') is not null Begin 
                drop table #cid 
                End 
                select FID into #cid from crm_WorkCircle where FVisitType={((FBillID==Convert.ToInt32(EnumBillKey.CRM_SaleLead))?"0":((FBillID==Convert.ToInt32(EnumBillKey.CRM_Customer))?"1":"-1"))} and FvisitObject in({FIDs}) 
            	delete from crm_WorkCircle where FID in(select FID from #cid)
                delete from crm_WorkCircleComment where FWorkCircleID in (select FID from #cid) 
                delete from crm_Like where FWorkCircleID in (select FID from #cid)   
            	delete from crm_Collection where FWorkCircleID in (select FID from #cid) 
            	delete from crm_EnclosurePath where FWorkCircleID in (select FID from #cid) 
            	delete from crm_ImagePath where FWorkCircleID in (select FID from #cid) 
            	delete from crm_Message where FWorkCircleID in (select FID from #cid) 
                drop table #cid
";
            listSql.Add(new object[] { Guid.NewGuid(), sql }, null);

            // The log entry is written before the batch runs. DeleteOperationLog removes it again
            // when the batch result is anything other than "OK", so a failed delete leaves no log.
            OperationLog(FBillID, FIDs, FUserID, "删除");
            string res = sqlHelper.ExecuteSqlTranParas(listSql);
            if (res != "OK")
            {
                DeleteOperationLog(FBillID, FIDs, FUserID, "删除");
            }
            return res;
        }
        /// <summary>
        /// 转移
        /// </summary>
        private string Transfer(int FBillID, int FUserID, string FIDs, string JsonData, int FDeptID, int FToDeptID)
        {
            // Transfers ownership of the selected records to FToUserID from the JSON, optionally
            // into sea FToSeaID, once the ban and FTransfer permission checks both answer "OK".
            // JSON flags decide the team handling, and the queued statements go to UpdateToUser,
            // whose result is returned.
            FIDs = ToSafeIdList(FIDs);
            // JsonData must deserialize to a JSON object for this cast to succeed.
            JObject obj = (JObject)JsonConvert.DeserializeObject(JsonData);
            string status = IsBanStatus(FBillID, FIDs.ToString());
            if (status != "OK") return status;
            status = Is_QEDT_PowerStatus(FBillID, FUserID, "FTransfer", FIDs);
            if (status != "OK") return status;
            // FToUserID is required and must parse as an integer.
            int FToUser = Convert.ToInt32(obj["FToUserID"].ToString());
            SetBillTableName(FBillID);
            // FToSeaID is optional: a missing or empty value becomes 0, and any other value must
            // parse as an integer.
            int FToSeaID = obj["FToSeaID"] == null ? 0 : obj["FToSeaID"].ToString() == "" ? 0 : Convert.ToInt32(obj["FToSeaID"].ToString());
            // Contacts skip the cross-level user/sea check and the customer-sea contact check. For
            // every other bill, both checks must return "OK" before anything is queued.
            if (FBillID != Convert.ToInt32(EnumBillKey.CRM_CustContact))
            {
                string res = ToUser_Sea_Power_Over("转移", Table, LeaguerTable, SeaTable, FToUser, FIDs, FToSeaID);
                //检查跨级权限转移
                if (res != "OK")
                {
                    return res;
                }
                //客户公海转移检查联系人
                status = CheckCustSeaTran(FBillID, FIDs);
                if (status != "OK")
                {
                    return status;
                }
            }

            Dictionary<object[], SqlParameter[]> listSql = new Dictionary<object[], SqlParameter[]>();
            string sql = "";
            // IsEmptyTeam is required for every bill. When true it clears all team rows of the
            // selected records; when false it removes only the receiving user's row.
            bool IsEmptyTeam = Convert.ToBoolean(obj["IsEmptyTeam"].ToString());

            if (FBillID == Convert.ToInt32(EnumBillKey.CRM_Customer))
            {
                bool IsSaveTeam = Convert.ToBoolean(obj["IsSaveTeam"].ToString());
                bool IsContainContact = Convert.ToBoolean(obj["IsContainContact"].ToString());
                bool IsSaveContactTeam = Convert.ToBoolean(obj["IsSaveContactTeam"].ToString());
                bool IsContainSaleLead = Convert.ToBoolean(obj["IsContainSaleLead"].ToString());
                bool IsSaveSaleLeadTeam = Convert.ToBoolean(obj["IsSaveSaleLeadTeam"].ToString());

                // Joining team to customer limits the delete to teams of selected customers, and
                // the FUserID filter is appended only when IsEmptyTeam is false.
                sql = $@"
                    delete t1 from crm_CustomerTeam t1
                    left join crm_Customer t2 on t1.FID=t2.FID
                    where t2.FID in({FIDs}) {((IsEmptyTeam) ? "" : "and t1.FUserID=" + FToUser.ToString())}";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                if (IsSaveTeam)
                {
                    // IsSaveTeam keeps each record's current owner as a power-0 team member,
                    // except where that owner already is the receiving user. For example, customer
                    // 8 owned by user 4 and moving to user 6 gets team row (8, 4, 0). FToUser is
                    // read when the statement runs, so the saved owner is whatever the column
                    // holds at that point in the batch.
                    sql = $"insert into crm_CustomerTeam(FID,FUserID,FPower)select FID,FToUser,0 from crm_Customer where FID in({FIDs}) and FToUser<>{ FToUser.ToString()}";
                    listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                }
                // The contact and sale-lead flags matter only for customer transfers. Contact
                // teams are reached through crm_CustContact.FID equal to the customer FID, and the
                // sale lead through the customer's FSaleLead column.
                if (IsContainContact)
                {
                    sql = $@"
                        delete t1 from crm_CustContactTeam t1
                        left join crm_CustContact t2 on t1.FID=t2.FEntryID 
                        left join crm_Customer t3 on t2.FID=t3.FID
                        where t3.FID in({FIDs}){( (IsEmptyTeam) ? "" : " and t1.FUserID=" + FToUser.ToString())}";
                    listSql.Add(new object[] { Guid.NewGuid(), sql }, null);

                    if (IsSaveContactTeam)
                    {
                        // Saves each contact's current owner into its contact team, keyed by
                        // FEntryID, with the same power-0 rule and receiver exclusion as the
                        // customer team.
                        sql = $@"
                        insert into crm_CustContactTeam(FID,FUserID,FPower)
                        select tt.FEntryID,tt.FToUser,0 from crm_CustContact tt
                        left join crm_Customer t1 on tt.FID=t1.FID where t1.FID in({FIDs}) and tt.FToUser<>{ FToUser.ToString()}";
                        listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                    }
                }

                if (IsContainSaleLead)
                {
                    sql = $@"
                        delete t1 from crm_SaleLeadTeam t1
                        left join crm_SaleLead t2 on t1.FID=t2.FID 
                        left join crm_Customer t3 on t2.FID=t3.FSaleLead 
                        where t3.FID in({FIDs}){( (IsEmptyTeam) ? "" : " and t1.FUserID=" + FToUser.ToString())}";
                    listSql.Add(new object[] { Guid.NewGuid(), sql }, null);

                    if (IsSaveSaleLeadTeam)
                    {
                        // Same owner-saving rule for the sale lead linked by FSaleLead.
                        sql = $@"
                        insert into crm_SaleLeadTeam(FID,FUserID,FPower)
                        select tt.FID,tt.FToUser,0 from crm_SaleLead tt
                        left join crm_Customer t1 on tt.FID=t1.FSaleLead where t1.FID in({FIDs}) and tt.FToUser<>{ FToUser.ToString()}";
                        listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                    }
                }
            }
            else if (FBillID == Convert.ToInt32(EnumBillKey.CRM_CustContact) || FBillID == Convert.ToInt32(EnumBillKey.CRM_SaleLead))
            {
                // Contacts are keyed by FEntryID and leads by FID, so KeyName lets one delete
                // serve both bills through TeamTable and Table.
                string KeyName = FBillID == Convert.ToInt32(EnumBillKey.CRM_CustContact) ? "FEntryID" : "FID";
                bool IsSaveTeam = Convert.ToBoolean(obj["IsSaveTeam"].ToString());
                sql = $@"
                delete t1 from {TeamTable} t1
                left join {Table} t2 on t1.FID=t2.{KeyName}
                where t2.{KeyName} in({FIDs}){((IsEmptyTeam) ? "" : " and t1.FUserID=" + FToUser.ToString())}";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                if (IsSaveTeam)
                {
                    // Saved previous owners go into the contact or lead team table matching the
                    // bill, again skipping rows whose owner is already the receiver.
                    sql = $"insert into {((FBillID == Convert.ToInt32(EnumBillKey.CRM_CustContact)) ? "crm_CustContactTeam" : "crm_SaleLeadTeam")}(FID,FUserID,FPower)select {KeyName},FToUser,0 from {((FBillID == Convert.ToInt32(EnumBillKey.CRM_CustContact)) ? "crm_CustContact" : "crm_SaleLead")} where {KeyName} in({FIDs}) and FToUser<>{ FToUser.ToString()}";
                    listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                }
            }
            else
            {
                // Other bills, the sea bills included, are rejected here after the permission and
                // cross-level checks have already run.
                return "参数错误";
            }

            // UpdateToUser receives the queued team statements together with the department and
            // target values; none of the queued statements has run yet.
            return UpdateToUser(FBillID, FUserID, FIDs, listSql, FDeptID, FToDeptID, "转移", FToUser, FToSeaID);
        }

        /// <summary>
        /// 退回
        /// </summary>
        private string ReturnSea(int FBillID, int FUserID, string FIDs, string JsonData)
        {
            // Returns customers or sale leads to the pool in one batch: the owner is cleared,
            // FGetStatus is reset to 0, the JSON Reason is stored in FReturn, and team rows are
            // deleted.
            FIDs = ToSafeIdList(FIDs);
            if (FBillID == Convert.ToInt32(EnumBillKey.CRM_Customer))
            {
                // Customers whose FType is 1 in view_crm_CustomerInfo cannot be returned. The
                // plural message is chosen when the cleaned list still contains a comma, that is,
                // when it holds more than one ID.
                string sql1 = $@"select count(1) [count] from view_crm_CustomerInfo where FID in({FIDs}) and FType=1";
                if (sqlHelper.ExecuteScalar(sql1) != 0)
                {
                    if (FIDs.IndexOf(',')!=-1)
                    {
                        return "所选数据含有经销商，不允许退回！";
                    }
                    return "经销商不允许退回！";
                }
            }
            JObject obj = (JObject)JsonConvert.DeserializeObject(JsonData);
            Dictionary<object[], SqlParameter[]> listSql = new Dictionary<object[], SqlParameter[]>();
            string sql = "";
            // The ban check comes after the FType refusal, so a record that fails both gets the
            // FType message.
            string status = IsBanStatus(FBillID, FIDs.ToString());
            if (status != "OK") return status;
            // Reason is required. FReturnIdentification is optional, defaults to "-1", and is
            // written only for sale leads.
            string Reason = obj["Reason"].ToString();
            string FReturnIdentification = obj["FReturnIdentification"]==null?"-1":obj["FReturnIdentification"].ToString();
                
            if (FBillID == Convert.ToInt32(EnumBillKey.CRM_Customer))
            {
                // Reason and user go in as SqlParameters while the ID list is interpolated. The
                // customer's contacts keep their rows but lose their owner, matched on contact FID
                // as the customer key.
                sql = $"update crm_Customer set FReturn=@Reason,FToUser=null,FGetStatus=0,FModifierDate=GETDATE(),FModifierID=@FUserID where FID in({FIDs})";
                SqlParameter[] paramsSql1 = { new SqlParameter("@Reason", Reason), new SqlParameter("@FUserID", FUserID) };
                listSql.Add(new object[] { Guid.NewGuid(), sql }, paramsSql1);
                sql = $"delete from crm_CustomerTeam where FID in({FIDs}) ";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                sql = $"update crm_CustContact set FToUser=null where FID in({FIDs}) ";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            }
            else if (FBillID == Convert.ToInt32(EnumBillKey.CRM_SaleLead))
            {
                sql = $"update crm_SaleLead set FReturn=@Reason,FReturnIdentification=@FReturnIdentification,FToUser=null,FGetStatus=0,FModifierDate=GETDATE(),FModifierID=@FUserID where FID in({FIDs})";
                SqlParameter[] paramsSql1 = { new SqlParameter("@Reason", Reason), new SqlParameter("@FUserID", FUserID), new SqlParameter("@FReturnIdentification", FReturnIdentification) };
                listSql.Add(new object[] { Guid.NewGuid(), sql }, paramsSql1);
                sql = $"delete from crm_SaleLeadTeam where FID in({FIDs}) ";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            }
            else
            {
                // Unknown bill keys return before anything runs; otherwise the batch result string
                // is returned directly.
                return "参数错误";
            }
            return sqlHelper.ExecuteSqlTranParas(listSql);
        }

        /// <summary>
        /// 废弃
        /// </summary>
        private string Discard(int FBillID, int FUserID, string FIDs, string JsonData)
        {
            // Discards by setting FBan=1 on the selected rows instead of deleting them. Contacts
            // are matched on FEntryID, customers and leads on FID, and any non-"OK" status from
            // IsBanStatus is returned unchanged.
            FIDs = ToSafeIdList(FIDs);
            JObject obj = (JObject)JsonConvert.DeserializeObject(JsonData);
            string status = IsBanStatus(FBillID, FIDs.ToString());
            if (status != "OK") return status;

            string sql = "";
            Dictionary<object[], SqlParameter[]> listSql = new Dictionary<object[], SqlParameter[]>();
            if (FBillID == Convert.ToInt32(EnumBillKey.CRM_Customer))
            {
                sql = $"update crm_Customer set FBan=1 where FID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            }
            else if (FBillID == Convert.ToInt32(EnumBillKey.CRM_CustContact))
            {
                sql = $"update crm_CustContact set FBan=1 where FEntryID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            }
            else if (FBillID == Convert.ToInt32(EnumBillKey.CRM_SaleLead))
            {
                sql = $"update crm_SaleLead set FBan=1 where FID in({FIDs})";
                listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            }
            else
            {
                return "参数错误";
            }
            return sqlHelper.ExecuteSqlTranParas(listSql);
        }

        //团队成员添加成员
        private string AddTeamUser(int FBillID, int FID, int FUserID, string JsonData)
        {
            // Adds users to the team of a single record (FID) in the bill's TeamTable.
            // SetBillTableName runs before TeamTable is used, and IsBanStatus must answer "OK" for
            // that record.
            SetBillTableName(FBillID);
            string status = IsBanStatus(FBillID, FID.ToString());
            if (status != "OK") return status;

            JObject obj = (JObject)JsonConvert.DeserializeObject(JsonData);
            // TeamUser is a comma list of user IDs from the JSON, reduced to integer tokens before
            // it is interpolated.
            string TeamUser = ToSafeIdList(obj["TeamUser"].ToString());
            int FPower = Convert.ToInt32(obj["FPower"].ToString());
            Dictionary<object[], SqlParameter[]> listSql = new Dictionary<object[], SqlParameter[]>();
            // Delete-then-insert makes this an upsert: a user already on the team is replaced with
            // the new power and role values instead of being duplicated. Only IDs found in t_User
            // get new rows, so an unknown ID is removed but not re-added.
            string sql = $"delete {TeamTable} where FID={FID.ToString()} and FUserID in({TeamUser})";
            listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            sql = $@"insert {TeamTable}(FID,FUserID,FPower,FTeamRole,FPlantArea,FDivision)
            select {FID.ToString()},FID,{FPower.ToString()},@FTeamRole,@FPlantArea,@FDivision 
            from t_User where FID in({TeamUser})";
            // SqlNull wraps the optional JSON values for FTeamRole, FPlantArea and FDivision
            // before they are bound.
            SqlParameter[] paramsSql1 = { new SqlParameter("@FTeamRole",SqlNull(obj["FTeamRole"])),new SqlParameter("@FPlantArea",SqlNull(obj["FPlantArea"])),new SqlParameter("@FDivision",SqlNull(obj["FDivision"])) };
            listSql.Add(new object[] { Guid.NewGuid(), sql }, paramsSql1);


            if (FBillID == Convert.ToInt32(EnumBillKey.CRM_Customer))
            {
                // FIsContact and FIsContactPower are read only for customer bills. When FIsContact
                // is 1, the same users are also put on every contact team of this customer, with
                // FIsContactPower as their power.
                int FIsContact = Convert.ToInt32(obj["FIsContact"].ToString());
                int FIsContactPower = Convert.ToInt32(obj["FIsContactPower"].ToString());
                if (FIsContact == 1)
                {
                    // This read runs immediately, outside the batch, so the contact list is fixed
                    // before any queued statement executes. The nested IN selects the FEntryID of
                    // each contact whose parent FID is this customer.
                    sql = $"select FEntryID from crm_CustContact where FEntryID in(select FEntryID from crm_CustContact where FID={FID.ToString()})";
                    DataSet ds = sqlHelper.GetDataSet(sql);
                    foreach (DataRow RowsInfo in ds.Tables[0].Rows)
                    {
                        int FIDContact = Convert.ToInt32(RowsInfo["FEntryID"]);
                        sql = $@"delete crm_CustContactTeam where FID ={FIDContact.ToString()} and FUserID in({TeamUser})";
                        listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                        sql = $@"
                        insert crm_CustContactTeam(FID,FUserID,FPower,FTeamRole,FPlantArea,FDivision)
                        select {FIDContact.ToString()},FID,{FIsContactPower.ToString()},@FTeamRole,@FPlantArea,@FDivision
                        from t_User where FID in({TeamUser})";
                        // A SqlParameter may belong to only one SqlParameterCollection at a time,
                        // so each queued statement gets its own array.
                        paramsSql1 = new SqlParameter[] { new SqlParameter("@FTeamRole", SqlNull(obj["FTeamRole"])), new SqlParameter("@FPlantArea", SqlNull(obj["FPlantArea"])), new SqlParameter("@FDivision", SqlNull(obj["FDivision"])) };
                        listSql.Add(new object[] { Guid.NewGuid(), sql }, paramsSql1);
                    }
                }
            }

            return sqlHelper.ExecuteSqlTranParas(listSql);
        }

        //团队成员编辑成员
        private string EditTeamUser(int FBillID, int FID, int FUserID, string JsonData)
        {
            // Follows the same delete-then-insert path as AddTeamUser, but binds the record FID
            // and the power as SqlParameters instead of interpolating them; only the TeamUser list
            // is interpolated.
            SetBillTableName(FBillID);
            string status = IsBanStatus(FBillID, FID.ToString());
            if (status != "OK") return status;

            JObject obj = (JObject)JsonConvert.DeserializeObject(JsonData);
            string TeamUser = ToSafeIdList(obj["TeamUser"].ToString());
            int FPower = Convert.ToInt32(obj["FPower"].ToString());
            Dictionary<object[], SqlParameter[]> listSql = new Dictionary<object[], SqlParameter[]>();
            string sql = $"delete {TeamTable} where FID={FID.ToString()} and FUserID in({TeamUser})";
            listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
            sql = $@"insert {TeamTable}(FID,FUserID,FPower,FTeamRole,FPlantArea,FDivision)
            select @FID,FID,@FPower,@FTeamRole,@FPlantArea,@FDivision from t_User where FID in({TeamUser})";
            SqlParameter[] paramsSql1 = { new SqlParameter("@FID",FID), new SqlParameter("@TeamUser", TeamUser), new SqlParameter("@FPower", FPower), new SqlParameter("@FTeamRole", SqlNull(obj["FTeamRole"])), new SqlParameter("@FPlantArea", SqlNull(obj["FPlantArea"])), new SqlParameter("@FDivision", SqlNull(obj["FDivision"])) };
            listSql.Add(new object[] { Guid.NewGuid(), sql }, paramsSql1);

            // Contact propagation mirrors AddTeamUser, with @FID bound to each contact's FEntryID
            // and @FPower to FIsContactPower.
            if (FBillID == Convert.ToInt32(EnumBillKey.CRM_Customer))
            {
                int FIsContact = Convert.ToInt32(obj["FIsContact"].ToString());
                int FIsContactPower = Convert.ToInt32(obj["FIsContactPower"].ToString());
                if (FIsContact == 1)
                {
                    sql = $"select FEntryID from crm_CustContact where FEntryID in(select FEntryID from crm_CustContact where FID={FID.ToString()})";
                    DataSet ds = sqlHelper.GetDataSet(sql);
                    foreach (DataRow RowsInfo in ds.Tables[0].Rows)
                    {
                        int FIDContact = Convert.ToInt32(RowsInfo["FEntryID"]);
                        sql = $@"delete crm_CustContactTeam where FID ={FIDContact.ToString()} and FUserID in({TeamUser})";
                        listSql.Add(new object[] { Guid.NewGuid(), sql }, null);
                        sql = $@"
                        insert crm_CustContactTeam(FID,FUserID,FPower,FTeamRole,FPlantArea,FDivision)
                        select @FID,FID,@FPower,@FTeamRole,@FPlantArea,@FDivision from t_User where FID in({TeamUser})";
                        paramsSql1 = new SqlParameter[] {new SqlParameter("@FID", FIDContact), new SqlParameter("@TeamUser", TeamUser), new SqlParameter("@FPower", FIsContactPower), new SqlParameter("@FTeamRole", SqlNull(obj["FTeamRole"])), new SqlParameter("@FPlantArea", SqlNull(obj["FPlantArea"])), new SqlParameter("@FDivision", SqlNull(obj["FDivision"])) };
                        listSql.Add(new object[] { Guid.NewGuid(), sql }, paramsSql1);
                    }
                }
            }
            return sqlHelper.ExecuteSqlTranParas(listSql);
        }

        //团队成员移除成员
        private string RemoveTeamUser(int FBillID, int FID, int FUserID, string JsonData)
        {
            // Removal is soft: matching team rows get FBan=1 and stay in TeamTable, so
            // DeDisableTeamMember can bring them back.
            SetBillTableName(FBillID);
            string status = IsBanStatus(FBillID, FID.ToString());
            if (status != "OK") return status;

            JObject obj = (JObject)JsonConvert.DeserializeObject(JsonData);
            string TeamUser = ToSafeIdList(obj["TeamUser"].ToString());
            Dictionary<object[], SqlParameter[]> listSql = new Dictionary<object[], SqlParameter[]>();
            // A listed user with no row on this record is simply not matched, and nothing changes
            // for them.
            string sql = $"update {TeamTable} set FBan=1 where FID={FID.ToString()} and FUserID in({TeamUser})";
            listSql.Add(new object[] { Guid.NewGuid(), sql }, null);

            return sqlHelper.ExecuteSqlTranParas(listSql);
        }

        //团队成员恢复成员
        private string DeDisableTeamMember(int FBillID, int FID, int FUserID, string JsonData)
        {
            // Reverses RemoveTeamUser by setting FBan back to 0 on the same record and user rows,
            // keeping their existing power and role values, unlike the delete-then-insert in
            // AddTeamUser.
            SetBillTableName(FBillID);
            string status = IsBanStatus(FBillID, FID.ToString());
            if (status != "OK") return status;

            JObject obj = (JObject)JsonConvert.DeserializeObject(JsonData);
            string TeamUser = ToSafeIdList(obj["TeamUser"].ToString());
            Dictionary<object[], SqlParameter[]> listSql = new Dictionary<object[], SqlParameter[]>();
            string sql = $"update {TeamTable} set FBan=0 where FID={FID.ToString()} and FUserID in({TeamUser})";
            listSql.Add(new object[] { Guid.NewGuid(), sql }, null);

            return sqlHelper.ExecuteSqlTranParas(listSql);
        }

        //只保留逗号分隔的整数ID
        private static string ToSafeIdList(string ids)
        {
            // Null or empty input is returned unchanged rather than split.
            if (string.IsNullOrEmpty(ids)) return ids;
            List<string> parts = new List<string>();
            // Each comma token that int.TryParse accepts is re-emitted in plain form and every
            // other token is dropped. For example, " 7,x,+3,-2" gives "7,3,-2", "x,y" gives "",
            // and a token too large for int fails to parse and is dropped.
            foreach (string item in ids.Split(','))
            {
                int id;
                if (int.TryParse(item, out id)) parts.Add(id.ToString());
            }
            return string.Join(",", parts);
        }
    }
}
