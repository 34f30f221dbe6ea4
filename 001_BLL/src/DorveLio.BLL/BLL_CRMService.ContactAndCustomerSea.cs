/*
 * Maintains customer contacts and customer seas (shared customer pools) by building SQL batches
 * and running them through sqlHelper. Most write methods first check the id text with TestIsInt,
 * check permission with IsBanAndPower, or both, and continue only when IsBanAndPower answers "OK".
 * Otherwise they return its reply or a fixed message. Writes report back as short status strings
 * and queries as DataSets. Both paged list queries rank rows into the session temp table #table,
 * then select a count result set and a page result set from it, then drop it.
 */
using System; 
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Security.Cryptography;
using DorveLio.Common;
using DorveLio.Help;
using DorveLio.Module;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using System.Collections.Generic;


namespace DorveLio.BLL
{
    public partial class BLL_CRMService
    {
        #region  客户联系人-----------

        #region 新增 修改 联系人
        /// <summary>
        /// 新增 修改 联系人
        /// </summary>
        public string OperationOneContact(string _action, int ContactID, int FUserID, string Data)
        {
            // Data must be a JSON object holding every key read below. A missing key gives a null
            // token, and calling ToString on it throws; nothing in this method catches that.
            JObject jo = (JObject)JsonConvert.DeserializeObject(Data);

            #region 实际数据
            // An empty province/city/county value becomes three "null" parts, so the three
            // Split(',') lookups below always find indexes 0–2 and turn each part into DBNull. A
            // non-empty value with fewer than three comma-separated parts makes index [1] or [2]
            // throw.
            if (jo["cat_PCC"].ToString().Trim() == "")
            {
                jo["cat_PCC"] = "null,null,null";
            }
            #endregion

            #region 执行操作SQL语句

            string strsql;
            SqlParameter[] para;
            // Only the edit path checks permission here, because the insert has no existing row to
            // check. Any answer other than "OK" is passed back to the caller unchanged.
            if (_action == "修改")
            {
                string Isok = IsBanAndPower("crm_CustContact", "crm_CustContactTeam", FUserID, ContactID.ToString());
                if (Isok == "OK")
                {
                    #region 修改 
                    // FSex is resolved from the sex name through t_Sex. An unknown name makes the
                    // subquery return NULL, so the column is cleared rather than left unchanged.
                    strsql = @"update crm_CustContact set FDeptID=@FDeptID,FCompanyID=@FCompanyID,FID=@Customer,FName=@FName,FSex=(select FID from t_Sex where FName=@Sex),FDeptName=@Dept,FPost=@Post,FNote=@Node,FMobilePhone=@Mobile,FPhone=@Phone,FEmail=@Email,
                    FProvince=@Province,FCity=@City,FCounty=@County,FAddress=@Address,FPostalCode=@PostalCode,FModifierID=@UserID,FModifierDate=@Date where FEntryID=@Contact";
                    #endregion
                }
                else
                {
                    return Isok;
                }
            }
            else if (_action == "新增")
            {
                #region 新增
                // A new contact is owned by the acting user, who is written both as owner
                // (FToUser) and as creator (FBillerID).
                strsql = @"insert into crm_CustContact(FDeptID,FCompanyID,FID,FName,FSex,FDeptName,FPost,FNote,FMobilePhone,FPhone,FEmail,FProvince,FCity,FCounty,FAddress,FPostalCode,FToUser,FBillerID,FBillerDate) values 
                (@FDeptID,@FCompanyID,@Customer,@FName,(select FID from t_Sex where FName=@Sex),@Dept,@Post,@Node,@Mobile,@Phone,@Email,@Province,@City,@County,@Address,@PostalCode,@UserID,@UserID,@Date) ";
                #endregion
            }
            else
            {
                return "参数异常";
            }

            // One parameter array serves both statements, so @Contact is supplied even for the
            // insert. Empty strings become DBNull so the columns store NULL. FDeptVal and
            // companyid must parse as integers or Convert.ToInt32 throws.
            para = new SqlParameter[]{ 
                     new SqlParameter("@FDeptID",Convert.ToInt32(jo["FDeptVal"].ToString())),
                     new SqlParameter("@FCompanyID",Convert.ToInt32(jo["companyid"].ToString())),    
                     new SqlParameter("@Customer", jo["customer"].ToString()!=""?jo["customer"].ToString():(object)DBNull.Value),
                     new SqlParameter("@FName",jo["name"].ToString()!=""?jo["name"].ToString():(object)DBNull.Value),
                     new SqlParameter("@Sex", jo["sex"].ToString()!=""?jo["sex"].ToString():(object)DBNull.Value), 
                     new SqlParameter("@Dept", jo["dept"].ToString()!=""?jo["dept"].ToString():(object)DBNull.Value), 
                     new SqlParameter("@Post", jo["post"].ToString()!=""?jo["post"].ToString():(object)DBNull.Value), 
                     new SqlParameter("@Node",jo["node"].ToString()!=""?jo["node"].ToString():(object)DBNull.Value), 
                     new SqlParameter("@Mobile",jo["mobile"].ToString()!=""?jo["mobile"].ToString():(object)DBNull.Value), 
                     new SqlParameter("@Phone", jo["phone"].ToString()!=""?jo["phone"].ToString():(object)DBNull.Value), 
                     new SqlParameter("@Email", jo["email"].ToString()!=""?jo["email"].ToString():(object)DBNull.Value), 
                     new SqlParameter("@Province", jo["cat_PCC"].ToString().Split(',')[0]!="null"?jo["cat_PCC"].ToString().Split(',')[0]:(object)DBNull.Value), 
                     new SqlParameter("@City", jo["cat_PCC"].ToString().Split(',')[1]!="null"?jo["cat_PCC"].ToString().Split(',')[1]:(object)DBNull.Value), 
                     new SqlParameter("@County", jo["cat_PCC"].ToString().Split(',')[2]!="null"?jo["cat_PCC"].ToString().Split(',')[2]:(object)DBNull.Value), 
                     new SqlParameter("@Address",jo["address"].ToString()!=""?jo["address"].ToString():(object)DBNull.Value), 
                     new SqlParameter("@PostalCode", jo["Postal"].ToString()!=""?jo["Postal"].ToString():(object)DBNull.Value), 
                     new SqlParameter("@UserID", FUserID),     
                     new SqlParameter("@Date", DateTime.Now),
                    new SqlParameter("@Contact",ContactID)
            };

            // Success is judged only by the affected-row count. An update whose FEntryID matches
            // no row returns "操作失败", not an error.
            if (sqlHelper.ExecuteNonQuery(strsql, para, CommandType.Text) > 0)
            {
                return "OK";
            }
            else
            {
                return "操作失败";
            }

            #endregion
        }
        #endregion

        #region 删除联系人
        /// <summary>
        /// ContactID is spliced into IN (...) lists, so it can be a single id or a comma-separated
        /// list such as "12,15". It must pass TestIsInt before any SQL is built.
        /// </summary>
        public string DeleteContact(string ContactID, int FUserID)
        {
            string strsql = "";
            if (TestIsInt(ContactID))
            {
                string Isok = IsBanAndPower("crm_CustContact", "crm_CustContactTeam", FUserID, ContactID);
                if (Isok == "OK")
                {
                    // Both deletes run in one batch. The contact rows and their team-membership
                    // rows go together. The count checked below is the one sqlHelper returns for
                    // the whole batch.
                    strsql = @"delete from crm_CustContact where FEntryID in(" + ContactID + @") " + Environment.NewLine +
                    @"  delete from crm_CustContactTeam where FID in(" + ContactID + @") ";
                    if (sqlHelper.ExecuteNonQuery(strsql, CommandType.Text) > 0)
                    {
                        return "OK";
                    }
                    else
                    {
                        return "操作失败";
                    }
                }
                else
                {
                    return Isok;
                }
            }
            else
            {
                return "参数异常";
            }
        }
        #endregion

        #region 转为责任人
        /// <summary>
        /// 转为负责人
        /// </summary>
        public string ReplacContactToUser(string Contact, int ActionUser, int FToUserID, string IsSaveTeam, bool JudgeJurisdiction)
        {
            if (TestIsInt(Contact))
            {
                string Isok = IsBanAndPower("crm_CustContact", "crm_CustContactTeam", ActionUser, Contact);
                if (Isok == "OK")
                {

                    #region 保存至团队
                    string strsql = "";
                    // Only the exact text "true" keeps the acting user on the team. Each generated
                    // block inserts a team row with FPower 0 only if that user is not already a
                    // member of that contact. For example, "5,7" yields two guarded inserts.
                    if (IsSaveTeam == "true")
                    {
                        if (Contact.IndexOf(',') != -1)
                        {
                            string[] ContactIDs = Contact.Split(',');
                            for (int i = 0; i < ContactIDs.Length; i++)
                            {
                                strsql += @"  
                                if((select COUNT(1) from crm_CustContactTeam where FID=" + ContactIDs[i] + " and FUserID=@ActionUser )<1)    " + Environment.NewLine +
                               @"     insert into crm_CustContactTeam(FID,FUserID,FPower) values(" + ContactIDs[i] + ",@ActionUser,0)  " + Environment.NewLine; ;
                            }
                        }
                        else
                        {
                            strsql = @"   
                            if((select COUNT(1) from crm_CustContactTeam where FID=" + Contact + " and FUserID=@ActionUser )<1)    " + Environment.NewLine +
                          @"     insert into crm_CustContactTeam(FID,FUserID,FPower) values(" + Contact + ",@ActionUser,0)  " + Environment.NewLine; ;
                        }
                    }
                    #endregion

                    #region 转换客户
                    // A snapshot of the target contacts goes into #table. If any of them was
                    // modified within the last 5 seconds, the batch returns one 'TimeLack' row and
                    // changes nothing. Otherwise it removes the new owner from the team, transfers
                    // only rows currently owned by ActionUser, adds the optional team rows, and
                    // returns how many listed contacts the new owner now holds.
                    string strsql2 = @"
                    if object_id('tempdb..#table') is not null Begin  
                    drop table #table  
                    End  
                    select FToUser,FModifierDate,FName into #table from crm_CustContact t1 where FEntryID in(" + Contact + @")   

                    if (select COUNT(1) from #table where DATEADD(SECOND,5,FModifierDate)>GETDATE())>0  
                        select distinct 'TimeLack' ErrorType from #table  --时间不足

                    else 
                    begin 
                        delete from crm_CustContactTeam where FID in(" + Contact + @") and FUserID=@FUserID 
                        update crm_CustContact set FToUser = @FUserID,FModifierDate = GETDATE(),FModifierID=@ActionUser where FEntryID in(" + Contact + @") and FToUser=@ActionUser    
                        " + strsql + @"    
         
                        select COUNT(1) num from crm_CustContact where FEntryID in(" + Contact + @") and FToUser=@FUserID   
                    end
                     drop table #table ";

                    SqlParameter[] parameters = new SqlParameter[]{ 
                                              new SqlParameter("@FUserID",FToUserID),                                 
                                              new SqlParameter("@ActionUser",ActionUser)
                                         };
                    // The first cell of the first result set is either the owned-contact count or
                    // the text 'TimeLack'.
                    string CkReturn = sqlHelper.GetDataSet(strsql2, parameters, CommandType.Text).Tables[0].Rows[0][0].ToString();
                    // Convert.ToInt32 fails on 'TimeLack'. The catch then returns that text to the
                    // caller as the reason. A count of 0 becomes the failure message.
                    try
                    {
                        return Convert.ToInt32(CkReturn) > 0 ? "操作成功" : "操作失败";
                    }
                    catch (Exception)
                    {
                        return CkReturn;
                    }
                    #endregion
                }
                else
                {
                    // Unlike the other methods, a refused permission check here returns a fixed
                    // message instead of IsBanAndPower's own reply.
                    return "您无相关权限";
                }
            }
            else
            {
                return "参数异常";
            }
        }
        #endregion

        #endregion

        #region 客户公海-----------
        #region 公海管理
        /// <summary>
        /// 公海管理
        /// </summary>
        public DataSet QuerySeaList(int FKuai, string Search, int Page, int Limit, string Filter, int FUserID)
        {
            // Page arrives 1-based and is made 0-based for the offset. For example, Page=3 and
            // Limit=20 become an offset of 40, so the page query returns ranks 41–60.
            Page = Page - 1;

            Filter = " 1=1 ";
            string Filter1 = " 1=1 ";
            if (Search != null && Search.Trim() != "")
            {
                // One @Search value, wrapped in % on both sides, is matched against the sea fields
                // and the names of its owner, creator, modifier and managers, through the t2, t3,
                // t4 and t6 joins.
                Filter1 = @" (t1.FName like @Search or t1.FNumber like @Search or t1.FBillerDate like @Search or t1.FModifierDate like @Search or t2.FName like @Search or  t3.FName like @Search or  t4.FName like @Search or t6.FName like @Search) ";
            }

            // A #table left over in the same connection session is dropped, so the SELECT ... INTO
            // below can recreate it.
            string strsql = @"if object_id('tempdb..#table') is not null Begin " + Environment.NewLine +
               @" 
            drop table #table " + Environment.NewLine +
               @" 
            End " + Environment.NewLine;
            string quanxian = "";
            // FKuai picks the scope: -1 for seas the user owns or manages, -2 for owned only, -3
            // for managed only. Any other value uses 1=2, which yields zero rows and a count of 0.
            if (FKuai == -1)
            {
                quanxian = @"(t1.FToUser=@FUserID or t1.FID in(select FID from crm_CustomerSeaManageUser where FUserID=@FUserID)) ";
            }
            else if (FKuai == -2)
            {
                quanxian = @"t1.FToUser=@FUserID";
            }
            else if (FKuai == -3)
            {
                quanxian = @"t1.FID in(select FID from crm_CustomerSeaManageUser where FUserID=@FUserID)";
            }
            else
            {
                quanxian = @"1=2";
            }
            // The manager join (t5/t6) repeats a sea once per manager. DISTINCT folds those
            // repeats back into one row, and DENSE_RANK by FID desc gives each sea one number, so
            // the paging filter counts seas, not joined rows. FManageUser joins manager names with
            // commas, and STUFF removes the leading comma.
            strsql += @"select distinct t1.FID,t1.FName,t1.FNumber,t1.FMax,t1.FBillerDate,t1.FModifierDate,t2.FName FToUserName,t3.FName FBillerIDName,t4.FName FModifierName,
            stuff((select ','+FName from t_User where FID in(select FUserID from crm_CustomerSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUser,
            DENSE_RANK()over(order by t1.FID desc) num into #table 
            from crm_CustomerSea t1 
            left join t_User t2 on t2.FID=t1.FToUser 
            left join t_User t3 on t3.FID=t1.FBillerID 
            left join t_User t4 on t4.FID=t1.FModifierID 
            left join crm_CustomerSeaManageUser t5 on t5.FID=t1.FID 
            left join t_User t6 on t5.FUserID=t6.FID 
            where " + quanxian + " and " + Filter1 + " and " + Filter + " order by t1.FID desc " + Environment.NewLine +
            @"  
                    
            select count(1) [count] from #table " + Environment.NewLine +
            @" 
                    
            select top " + Limit + " * from #table tt where tt.num>" + (Page * Limit);
            // The temp table is dropped in the same batch after both result sets have been read
            // from it.
            strsql += "drop table #table ";
            SqlParameter[] para = new SqlParameter[]
                  {
                      new SqlParameter("@Search", "%"+Search+"%"),
                      new SqlParameter("@FUserID",FUserID)
                  };
            return sqlHelper.GetDataSet(strsql, para, CommandType.Text);
        }
        #endregion

        #region 查询一条公海数据
        /// <summary>
        /// 查询一条公海数据
        /// </summary>
        public DataSet QueryOneSea(int SeaID)
        {
            // Returns at most one row for the sea. Managers and members each come back twice, as a
            // comma-joined name list and as a comma-joined id list. CustomerNum counts the
            // crm_Customer rows assigned to this sea. FMax appears both as FCustQty and under its
            // own name.
            string strsql = @"
select t1.FID,t1.FName,t1.FNumber,t1.FMax FCustQty,t1.FBillerDate,t1.FModifierDate,t2.FName FToUserName,t3.FName FBillerIDName,
stuff((select ','+FName from t_User where FID in(select FUserID from crm_CustomerSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUser,
stuff((select ','+convert(varchar,FID) from t_User where FID in(select FUserID from crm_CustomerSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUserNumber,
stuff((select ','+FName from t_User where FID in(select FUserID from crm_CustomerSeaLeaguerUser where FID=t1.FID) for xml path('')),1,1,'') FLeaguerUser,
stuff((select ','+convert(varchar,FID) from t_User where FID in(select FUserID from crm_CustomerSeaLeaguerUser where FID=t1.FID) for xml path('')),1,1,'') FLeaguerUserNumber,
(select count(1) from crm_Customer where FToSeaID=t1.FID) CustomerNum,
t4.FName FModifierName,FGoAndGetRule,FGetRule,FMax,FClearRule1,FClearRule2,FReturnRule1,FReturnRule2,FTransferRule
from crm_CustomerSea t1 
left join t_User t2 on t1.FToUser=t2.FID
left join t_User t3 on t1.FBillerID=t3.FID 
left join t_User t4 on t1.FModifierID=t4.FID 
where t1.FID=@FID order by t1.FID desc ";

            SqlParameter[] parameters = new SqlParameter[]{ 
              new SqlParameter("@FID",SeaID)
         };
            return sqlHelper.GetDataSet(strsql, parameters, CommandType.Text);
        }
        #endregion

        #region 新增公海
        /// <summary>
        /// 新增公海
        /// </summary>
        public object OperationOneSea(string _action, int SeaID, int FUserID, string Data)
        {
            // Any exception, including a missing JSON key or a bad number, is caught and its
            // message is returned. That is why the return type is object: callers get either
            // ActionSaveData's result or a string.
            try
            {
                JObject jo = (JObject)JsonConvert.DeserializeObject(Data);

                // Each follow-up statement is keyed by a fresh object[] holding a new Guid and the
                // SQL text. A new array is used every time, so two entries with the same SQL never
                // collide. A null value means the statement takes no parameters.
                Dictionary<object[], SqlParameter[]> SqlList = new Dictionary<object[], SqlParameter[]>();
                string strsql = "";
                if (_action == "新增")
                {
                    #region 新增客户公海
                    // The insert ends by selecting SCOPE_IDENTITY() and the update ends by
                    // selecting @Sea. Either way, the main statement yields the sea id.
                    strsql = @"insert into crm_CustomerSea(FNumber,FName,FToUser,FBillerID,FBillerDate,FGoAndGetRule,FGetRule,FMax,FClearRule1,FClearRule2,FReturnRule1,FReturnRule2,FTransferRule) values(@Number,@Name,@User,@User,@Time,@FGoAndGetRule,@FGetRule,@FMax,@FClearRule1,@FClearRule2,@FReturnRule1,@FReturnRule2,@FTransferRule);
                    SELECT SCOPE_IDENTITY()" + Environment.NewLine;
                    #endregion
                }
                else if (_action == "修改")
                {
                    #region 修改客户公海
                    strsql = @"update crm_CustomerSea set FNumber=@Number,FName=@Name,FModifierID=@User,FModifierDate=@Time,FGoAndGetRule=@FGoAndGetRule,FGetRule=@FGetRule,FMax=@FMax,FClearRule1=@FClearRule1,FClearRule2=@FClearRule2,FReturnRule1=@FReturnRule1,FReturnRule2=@FReturnRule2,FTransferRule=@FTransferRule where FID=@Sea;
                    select @Sea" + Environment.NewLine;
                    #endregion
                }
                else
                {
                    return "参数异常";
                }


                // The form values are normalised before saving. FGoAndGetRule is 0 only for "0",
                // otherwise 1. FGetRule stores "0" or the FGetRuleDay text. "on" checkboxes become
                // 1, others 0. Empty numeric fields become 0, and other values must parse as
                // integers.
                SqlParameter[] sp = new SqlParameter[]{new SqlParameter("@Number", jo["number"].ToString()!=""?jo["number"].ToString():(object)DBNull.Value), 
                  new SqlParameter("@Name", jo["name"].ToString()!=""?jo["name"].ToString():(object)DBNull.Value),

                  new SqlParameter("@FGoAndGetRule", jo["FGoAndGetRule"].ToString()=="0"?0:1),
                  new SqlParameter("@FGetRule", jo["FGetRule"].ToString()=="0"?"0":jo["FGetRuleDay"].ToString()),
                  new SqlParameter("@FMax", jo["FMax"].ToString()==""?0:Convert.ToInt32(jo["FMax"].ToString())),
                  new SqlParameter("@FClearRule1", jo["FClearRule1"].ToString()=="on"?1:0),
                  new SqlParameter("@FClearRule2", jo["FClearRule2"].ToString()=="on"?1:0),
                  new SqlParameter("@FReturnRule1", jo["FReturnRule1"].ToString()==""?0:Convert.ToInt32(jo["FReturnRule1"].ToString())),
                  new SqlParameter("@FReturnRule2", jo["FReturnRule2"].ToString()==""?0:Convert.ToInt32(jo["FReturnRule2"].ToString())),
                  new SqlParameter("@FTransferRule", jo["FTransferRule"].ToString()=="on"?1:0),

                  new SqlParameter("@User", FUserID), 
                  new SqlParameter("@Time", DateTime.Now),
                  new SqlParameter("@Sea",SeaID) 
                };

                // The manager and member lists are cleared first, so the inserts below replace
                // them rather than add to them. In these follow-up statements, {0} sits in the FID
                // position.
                string strsql_ManageUser = "delete crm_CustomerSeaManageUser where FID={0}";//公海管理员
                SqlList.Add(new object[] { Guid.NewGuid(), strsql_ManageUser }, null);
                string strsql_LeaguerUser = "delete crm_CustomerSeaLeaguerUser where FID={0}";//公海成员
                SqlList.Add(new object[] { Guid.NewGuid(), strsql_LeaguerUser }, null);

                //公海管理员
                string strsql_Insert4 = "";
                List<SqlParameter> sqllist = new List<SqlParameter>(); ;
                // Builds one multi-row insert of the form "select {0},@FUserID0 union all select
                // {0},@FUserID1 ...". For example, "3,8" gives two rows with parameters
                // @FUserID0="3" and @FUserID1="8". Split on an empty string returns one empty
                // element, so the loop always runs at least once.
                string[] Users = jo["ManageUser"].ToString().Split(',');
                for (int i = 0; i < Users.Length; i++)
                {
                    if (strsql_Insert4 == "")
                    {
                        strsql_Insert4 = @"select {0},@FUserID" + i.ToString() + Environment.NewLine;
                    }
                    else
                    {
                        strsql_Insert4 += @"union all select {0},@FUserID" + i.ToString() + Environment.NewLine;
                    }
                    sqllist.Add(new SqlParameter("@FUserID" + i.ToString(), Users[i]));
                }
                // The insert head is prepended only after the loop, so the statement starts with
                // "insert ... select" and each later row joins with "union all".
                if (strsql_Insert4 != "")
                {
                    strsql_Insert4 = @"insert into crm_CustomerSeaManageUser(FID,FUserID)" + strsql_Insert4;
                    SqlList.Add(new object[] { Guid.NewGuid(), strsql_Insert4 }, sqllist.ToArray());
                }

                //公海成员
                string strsql_Insert5 = "";
                List<SqlParameter> sqllist5 = new List<SqlParameter>(); ;
                // Members use the same pattern as managers. Their parameter names restart at
                // @FUserID0, which works because they go into a separate parameter array.
                string[] LeaguerUser = jo["LeaguerUser"].ToString().Split(',');
                for (int i = 0; i < LeaguerUser.Length; i++)
                {
                    if (strsql_Insert5 == "")
                    {
                        strsql_Insert5 = @"select {0},@FUserID" + i.ToString() + Environment.NewLine;
                    }
                    else
                    {
                        strsql_Insert5 += @"union all select {0},@FUserID" + i.ToString() + Environment.NewLine;
                    }
                    sqllist5.Add(new SqlParameter("@FUserID" + i.ToString(), LeaguerUser[i]));
                }
                if (strsql_Insert5 != "")
                {
                    strsql_Insert5 = @"insert into crm_CustomerSeaLeaguerUser(FID,FUserID)" + strsql_Insert5;
                    SqlList.Add(new object[] { Guid.NewGuid(), strsql_Insert5 }, sqllist5.ToArray());
                }

                // ActionSaveData receives the main statement with its parameters, plus the queued
                // delete and insert statements with theirs.
                return sqlHelper.ActionSaveData(strsql, sp, SqlList);
            }
            catch (Exception msg)
            {
                return msg.Message;
            }
        }
        #endregion

        #region 删除公海
        public string DeleteCustomerSea(string SeaID, int FUserID)
        {
            if (TestIsInt(SeaID))
            {
                // The batch runs in a named transaction. @Error adds up @@ERROR after each delete.
                // @@ERROR is reset by every statement, so the final check reads the update's error
                // plus that running total, and rolls back if any is non-zero.
                string strsql = @"begin transaction t_DeleteCustomerSea " + Environment.NewLine;
                strsql += @" delete from crm_CustomerSea where FID in(" + SeaID + @") declare @Error int=@@ERROR " + Environment.NewLine;
                strsql += @" delete from crm_CustomerSeaManageUser where FID in(" + SeaID + @") set @Error=@Error+@@ERROR " + Environment.NewLine;
                // Customers in the deleted seas are detached (FToSeaID set to NULL), not deleted.
                strsql += @" update crm_Customer set FToSeaID=null where FToSeaID in(" + SeaID + @") " + Environment.NewLine;
                strsql += @" if @@ERROR+@Error!=0   
                    rollback transaction  
                else   
                    commit transaction t_DeleteCustomerSea ";

                if (sqlHelper.ExecuteNonQuery(strsql, CommandType.Text) <= 0)
                {
                    return "操作失败";
                }
                else
                {
                    return "OK";
                }
            }
            else
            {
                return "参数异常";
            }
        }
        #endregion

        #region 公海客户
        public DataSet QueryCustomerSeaList(int Sea, int FUserID, int Page, int Limit, string Filter, string Search)
        {
            // Page is made 0-based as in QuerySeaList. Filter2 starts with "and" because it is
            // appended after "where 1=1".
            Page = Page - 1;
            string Filter2 = " ";
            if (Search != null && Search.Trim() != "")
            {
                Filter2 = @" and (FNumber like @Search or FName like @Search or FUsageLevelText like @Search or FRelationStatusText like @Search or FProvinceText like @Search or FPhone like @Search or FBillerDate like @Search) ";
            }
            string whereSql = "";
            // For Sea == -1, the list holds every customer without a sea, plus customers in seas
            // where the user is a manager. It also holds customers in seas where the user is a
            // member and FGoAndGetRule is 0. UNION removes customers that match both parts.
            if (Sea == -1)
            {
                whereSql = "select ROW_NUMBER()over(order by FID desc) num,* into #table from " + Environment.NewLine +
                    @"(
	                --没有公海池的客户全展示

	                select FID,FNumber,FName,FToSeaID,FToSeaName,FUsageLevelText,FRelationStatusText,FProvinceText,FPhone,FBillerDate,FToUserName
	                from view_crm_CustomerInfo  
	                where isnull(FToSeaID,0)=0
	                union
	                select t0.FID,t0.FNumber,t0.FName,t0.FToSeaID,t0.FToSeaName,t0.FUsageLevelText,t0.FRelationStatusText,t0.FProvinceText,t0.FPhone,t0.FBillerDate,t0.FToUserName
	                from view_crm_CustomerInfo t0
	                left join crm_CustomerSea t1 on t0.FToSeaID=t1.FID
	                where isnull(FToSeaID,0)>0 
	                and (FToSeaID in(select FID from crm_CustomerSeaManageUser where FUserID=" + FUserID.ToString() + @") --公海管理员

                    or (FToSeaID in(select FID from crm_CustomerSeaLeaguerUser where FUserID=" + FUserID.ToString() + @")and t1.FGoAndGetRule=0))--公海成员 and 分配领取规则=0
                ) tt where 1=1 ";
            }
            else
            {
                // For a specific sea, the same manager-or-member rule applies, limited to that one
                // sea id. A user with neither role sees no rows.
                whereSql = "select ROW_NUMBER()over(order by FID desc) num,* into #table from " + Environment.NewLine +
                    @"(
                    select t0.FID,t0.FNumber,t0.FName,t0.FToSeaID,t0.FToSeaName,t0.FUsageLevelText,t0.FRelationStatusText,t0.FProvinceText,t0.FPhone,t0.FBillerDate,t0.FToUserName
                    from view_crm_CustomerInfo t0
                    left join crm_CustomerSea t1 on t0.FToSeaID=t1.FID
                    where FToSeaID=" + Sea.ToString() + @"
                    and (FToSeaID in(select FID from crm_CustomerSeaManageUser where FUserID=" + FUserID.ToString() + @") --公海管理员

                    or (FToSeaID in(select FID from crm_CustomerSeaLeaguerUser where FUserID=" + FUserID.ToString() + @")and t1.FGoAndGetRule=0))--公海成员 and 分配领取规则=0
                )tt where 1=1 ";
            }

            string strsql = @"if object_id('tempdb..#table') is not null Begin " + Environment.NewLine +
               @" 
            drop table #table " + Environment.NewLine +
               @" 
            End " + Environment.NewLine;

            strsql += whereSql + Environment.NewLine + Filter2 + " order by FNumber";
            strsql += @" select count(1) [count] from #table " + Environment.NewLine;
            // ROW_NUMBER gives every customer a distinct num, so "num > offset" with TOP Limit
            // returns exactly one page. For example, Page=2 and Limit=10 return nums 11–20,
            // ordered by num.
            strsql += @" select top " + Limit + " * from #table tt where tt.num>" + (Page * Limit).ToString() + " order by num" + Environment.NewLine;
            strsql += "drop table #table ";

            SqlParameter[] para = new SqlParameter[]{ 
                       new SqlParameter("@Search", "%"+Search+"%")                                 
              };
            return sqlHelper.GetDataSet(strsql, para, CommandType.Text);
        }
        /// <summary>
        /// Returns the id and name of every sea, with no permission filter.
        /// </summary>
        public DataSet QueryCustomerSeaName()
        {
            string strsql = @"select distinct FID,FName from crm_CustomerSea";

            return sqlHelper.GetDataSet(strsql, null, CommandType.Text);
        }
        #endregion

        #region 退回
        /// <summary>
        /// Returns customers to their sea. The owner is cleared, FGetStatus is set to 0 and the
        /// reason is stored. An empty Reason becomes NULL.
        /// </summary>
        public string ReturnCustomer(string CustomerID, int FUserID, string Reason)
        {
            if (!TestIsInt(CustomerID))
            {
                return "参数异常";
            }
            string Isok = IsBanAndPower("crm_Customer", "crm_CustomerTeam", FUserID, CustomerID);
            if (Isok == "OK")
            {
                // Only rows still owned by FUserID are updated, but the team rows of every listed
                // id are deleted. Because the batch count includes those deletes, "OK" can come
                // back even when no customer row changed.
                string strsql = @"update crm_Customer set FReturn=@Reason,FToUser=null,FGetStatus=0,FModifierDate=GETDATE(),FModifierID=@FUserID where FID in(" + CustomerID + @") and FToUser=@FUserID  " + Environment.NewLine +
                  @"  delete from crm_CustomerTeam where FID in(" + CustomerID + @")  ";
                SqlParameter[] para = new SqlParameter[]{     
                    new SqlParameter("@Reason",Reason==""?(object)DBNull.Value:Reason),
                    new SqlParameter("@FUserID",FUserID)
                };
                if (sqlHelper.ExecuteNonQuery(strsql, para, CommandType.Text) <= 0)
                {
                    return "操作失败";
                }
                else
                {
                    return "OK";
                }
            }
            else
            {
                return Isok;
            }
        }
        #endregion
        #endregion
    }
}
