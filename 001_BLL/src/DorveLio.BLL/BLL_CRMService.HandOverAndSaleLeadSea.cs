/*
 * Implements the CRM business operations that assign, move and re-own customers, and that list,
 * read, save and delete sale-lead sea pools, plus a paged feed of a customer owner's work-circle
 * posts. Each write method first validates the id text and asks IsBanAndPower for permission. It
 * then sends one T-SQL batch that copies the target rows into #table, checks the sea quota and a
 * 5-second recent-change window, and either selects an error type or performs the change and
 * selects a count. The C# side reads the first cell of the first result set. A number above zero
 * becomes "OK", and text that cannot be converted is passed back to the caller as the error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlTypes;
using DorveLio.Common;

namespace DorveLio.BLL
{
    public partial class BLL_CRMService
    {
        /// <summary>
        /// 分配客户
        /// </summary>
        /// <param name="CustomerID">客户的ID</param>
        /// <param name="FUserID">被分配者ID</param>
        /// <param name="ActionUser">操作者ID</param>
        /// <returns></returns>
        public string DistributionCustomer(string CustomerID, int FUserID, int ActionUser)
        {
            // CustomerID is pasted as text into every IN (...) list of the batch, so it must pass
            // TestIsInt first. The code treats it as a comma-separated id list, as
            // ReplaceCustomerToUser shows by splitting it on commas.
            if (!TestIsInt(CustomerID))
            {
                return "参数异常";
            }
            // The permission text is reused: "OK" lets the batch run, and any other string falls
            // through to the final return unchanged as the caller's message.
            string sqlQuery = IsBanAndPower("crm_Customer", "crm_CustomerTeam", ActionUser, CustomerID);
            if (sqlQuery == "OK")
            {
                // #table holds one row per selected customer with its sea's quota, where nullif
                // turns FMax 0 into NULL so the quota test is never true. It also holds how many
                // customers of that sea FUserID already owns and how many selected ids sit in that
                // sea. Quota is tested before the time window. Example: FMax 10, user already owns
                // 8 there, 3 selected, 11>10 gives ExceedNumber with the sea name. On success the
                // new owner's team rows for those customers are removed before ownership, fetch
                // status and modifier are set.
                sqlQuery = @"
                declare @IsNotManageUser int,@TimeLack int,@ExceedNumber int;--1.进行操作的用户是不是管理员 2,修改间隔时间不得小于一分钟 3,超过个数   
                if object_id('tempdb..#table') is not null Begin 
                drop table #table 
                End 
    	            select distinct t1.FModifierDate,FToSeaID,t1.FID,t1.FName,t1.FToUser,t2.FName FToSeaName,(select nullif(FMax,0) from crm_CustomerSea where FID=t1.FToSeaID) FMax,
                    (select COUNT(1) from crm_Customer where FToSeaID=t1.FToSeaID and FToUser=@FUserID) ReceiptNumber,              --某公海池下由该用户负责的客户数量       
    	            (select COUNT(1) from crm_Customer where FToSeaID=t1.FToSeaID and FID in(" + CustomerID + @")) CustomerNumber,  --该用户在某公海池已负责多少客户      
                    (select COUNT(1) from crm_CustomerSeaManageUser where FID=t1.FToSeaID and FUserID=@ActionUser ) IsNotManageUser 
                    into #table from crm_Customer t1 left join crm_CustomerSea t2 on t2.FID=t1.FToSeaID where t1.FID in(" + CustomerID + @")  
		  
    	            select @ExceedNumber=COUNT(1) from #table where CustomerNumber+ReceiptNumber>FMax  
		            select @TimeLack=COUNT(1) from #table where DATEADD(SECOND,5,FModifierDate)>GETDATE()

                    if @ExceedNumber>0 
    		            select distinct 'ExceedNumber' ErrorType,FToSeaName from #table where CustomerNumber+ReceiptNumber>FMax --数量超出 
    	            else if @TimeLack>0 
			            select distinct 'TimeLack' ErrorType from #table  --时间不足 
                    else 
		            begin  
                        if((select COUNT(1) from crm_CustomerTeam where FID in(" + CustomerID + @") and FUserID=@FUserID)>0)       
	                        delete from crm_CustomerTeam where FID in(" + CustomerID + @") and FUserID=@FUserID         
    		            update crm_Customer set FGetStatus=1,FGetTime=getdate(),FToUser=@FUserID,FModifierDate=GETDATE(),FModifierID=@ActionUser where FID in(" + CustomerID + @")   
                        select COUNT(1) num from crm_Customer where FID in(" + CustomerID + @")  
    	            end  
                drop table #table";

                // Only the two user ids travel as parameters; the customer ids are already inside
                // the text.
                SqlParameter[] paramArray = {
                                                new SqlParameter("@FUserID",FUserID), 
                                                new SqlParameter("@ActionUser",ActionUser)
                                            };

                // Variable assignments and SELECT INTO produce no result sets, so Tables[0] is the
                // first output select: either an error-type row or the final count.
                string result = sqlHelper.GetDataSet(sqlQuery, paramArray, CommandType.Text).Tables[0].Rows[0][0].ToString();
                try
                {
                    // An error type such as "ExceedNumber" makes Convert.ToInt32 throw, and the
                    // catch returns that text. A count of 0, for example when none of the ids
                    // exist, yields the failure message.
                    return Convert.ToInt32(result) > 0 ? "OK" : "操作失败";
                }
                catch (Exception) { return result; }
            }
            return sqlQuery;
        }

        /// <summary>
        /// 转移客户
        /// </summary>
        /// <param name="CustomerID">客户的ID</param>
        /// <param name="ActionUser">操作者ID</param>
        /// <param name="TransferCustomerSea">被转入到那个公海id</param> 
        /// <returns></returns>
        public string TransferCustomer(string CustomerID, int ActionUser, int TransferCustomerSea)
        {
            // Both checks are combined here, so a bad id list and a refused permission give the
            // same no-permission text, unlike DistributionCustomer, which returns IsBanAndPower's
            // own message.
            if (TestIsInt(CustomerID) && IsBanAndPower("crm_Customer", "crm_CustomerTeam", ActionUser, CustomerID) == "OK")
            {
                // The time window is checked before the quota here. ReceiveCount is how many
                // customers the current owner already has in the target sea, and each row tests
                // ReceiveCount+1 on its own, so selected customers are not added together.
                // Example: target FMax 5, owner has 5 there, 6>5 gives an error row naming the
                // customer's current sea. On success only the sea changes; the owner stays.
                string sqlQuery = @"declare @TimeLack int;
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
                    drop table #table ";


                SqlParameter[] paramArray = {
                                                new SqlParameter("@ActionUser",ActionUser), 
                                                new SqlParameter("@TransferCustomerSea",TransferCustomerSea)
                                            };

                // The quota error row carries a message string as its first column, so conversion
                // fails and that message is returned as-is.
                string result = sqlHelper.GetDataSet(sqlQuery, paramArray, CommandType.Text).Tables[0].Rows[0][0].ToString();
                try
                {
                    return Convert.ToInt32(result) > 0 ? "OK" : "操作失败";
                }
                catch (Exception)
                {
                    return result;
                }
            }
            return "您无相关权限";
        }

        /// <summary>
        /// 更换客户负责人及其联系人和销售线索
        /// </summary>
        /// <param name="CustomerID">客户的ID</param>
        /// <param name="ActionUser">操作者ID</param>
        /// <param name="FToUserID">被更换者ID</param>
        /// <param name="IsSaveTeam">是否保留团队成员权限：ture/false</param>
        /// <param name="IsContainContact">是否包含联系人:ture/false</param>
        /// <param name="IsSaveContactTeam">是否保留联系人团队成员权限：ture/false;</param>
        /// <param name="IsContainSaleLead">是否包含销售线索:ture/false</param>
        /// <param name="IsSaveSaleLeadTeam">是否保留销售线索团队成员权限：ture/false;</param>
        /// <returns></returns>
        public Dictionary<string, string> ReplaceCustomerToUser(string CustomerID, int ActionUser, int FToUserID, string IsSaveTeam, string IsContainContact, string IsSaveContactTeam, string IsContainSaleLead, string IsSaveSaleLeadTeam)
        {
            // Each step's outcome is stored under its own key. If CustomerID fails TestIsInt, the
            // empty dictionary is returned.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (TestIsInt(CustomerID))
            {
                string IsBan = IsBanAndPower("crm_Customer", "crm_CustomerTeam", ActionUser, CustomerID);
                if (IsBan == "OK")
                {
                    string addToTeamUser = "";
                    // Only the exact lowercase "true" enables this. Each block adds the operator
                    // as a team member with FPower 0 unless already present. The blocks are
                    // appended after the update inside the same batch, so they share the
                    // @ActionUser parameter.
                    if (IsSaveTeam == "true")
                    {
                        // Example: "12,15" yields two conditional inserts, one for FID 12 and one
                        // for FID 15. The single-id branch builds the same block for one id.
                        if (CustomerID.IndexOf(',') != -1)
                        {
                            string[] str = CustomerID.Split(',');

                            for (int i = 0; i < str.Length; i++)
                            {
                                addToTeamUser += @"  
                                if((select COUNT(1) from crm_CustomerTeam where FID=" + str[i] + @" and FUserID=@ActionUser )<1)    
                                    insert into crm_CustomerTeam(FID,FUserID,FPower) values(" + str[i] + @",@ActionUser,0)  " + Environment.NewLine;

                            }
                        }
                        else
                        {
                            addToTeamUser = @"   
                            if((select COUNT(1) from crm_CustomerTeam where FID=" + CustomerID + @" and FUserID=@ActionUser )<1)    
                                insert into crm_CustomerTeam(FID,FUserID,FPower) values(" + CustomerID + @",@ActionUser,0)  " + Environment.NewLine;
                        }
                        //团队成员添加原负责人
                    }


                    // ReceiptNumber is what the new owner already holds in each sea. The update
                    // only touches listed customers whose FToUser is the operator, so customers
                    // owned by someone else are left as they are. The final count covers listed
                    // customers owned by the new owner afterwards, including any that were already
                    // theirs.
                    string sqlQuery = @"
                    declare @TimeLack int,@ExceedNumber int;
                    if object_id('tempdb..#table') is not null Begin 
                    drop table #table 
                    End 
                    select t1.FModifierDate,(select FName from crm_CustomerSea where FID=t1.FToSeaID) FToSeaName,(select nullif(FMax,0) from crm_CustomerSea where FID=t1.FToSeaID) FMax,FToUser,FName,     
                    (select COUNT(1) from crm_Customer where FToSeaID=t1.FToSeaID and FToUser=@FUserID) ReceiptNumber,                --某公海池下由该用户负责的客户数量  
                    (select COUNT(1) from crm_Customer where FToSeaID=t1.FToSeaID and FID in(" + CustomerID + @")) CustomerNumber     --该用户在某公海池已负责多少客户  
                    into #table from crm_Customer t1 where FID in(" + CustomerID + @")  

                    select @TimeLack = COUNT(1) from #table where DATEADD(SECOND,5,FModifierDate)>GETDATE()
                    select @ExceedNumber = COUNT(1) from #table where FMax<ReceiptNumber+CustomerNumber

                    if @ExceedNumber>0 
                        select distinct 'ExceedNumber' ErrorType,FToSeaName from #table where FMax<ReceiptNumber+CustomerNumber --被操作者名下客户数量超过公海池规定

                    else if @TimeLack>0 
                        select distinct 'TimeLack' ErrorType from #table  --时间不足

                    else 
                    begin
                        delete from crm_CustomerTeam where FID in(" + CustomerID + ") and FUserID=@FUserID " + @"
                        update crm_Customer set FToUser = @FUserID,FGetTime=getdate(),FModifierDate = GETDATE(),FModifierID = @ActionUser where FID in(" + CustomerID + ") and FToUser=@ActionUser " + addToTeamUser + @"    
     
                        select COUNT(1) num from crm_Customer where FID in(" + CustomerID + @") and FToUser=@FUserID   
                    end
                     drop table #table ";


                    SqlParameter[] paramArray = {
                                                new SqlParameter("@FUserID",FToUserID), 
                                                new SqlParameter("@ActionUser",ActionUser)
                                            };
                    // The raw first cell, either a count or an error type, is recorded under the
                    // first key before any conversion.
                    DataSet ds = sqlHelper.GetDataSet(sqlQuery, paramArray, CommandType.Text);

                    dict.Add("更换客户负责人", ds.Tables[0].Rows[0][0].ToString());

                    try
                    {
                        // When the first cell is an error type, conversion throws and the empty
                        // catch ends the work with only that first entry. Contacts and sale leads
                        // cascade only when at least one customer now belongs to the new owner.
                        if (Convert.ToInt32(ds.Tables[0].Rows[0][0]) > 0)
                        {
                            if (IsContainContact == "true")
                            {
                                string CustContactID = "";
                                // Contact entry ids are joined with a trailing comma that is
                                // trimmed below. Example: rows 5 and 7 give "5,7,", which is
                                // passed as "5,7".
                                DataTable dt = sqlHelper.ExecuteQuery("select distinct FEntryID from crm_CustContact where FID in(" + CustomerID + ")", CommandType.Text);
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    CustContactID += dt.Rows[i][0]?.ToString() + ",";
                                }
                                if (CustContactID.Length > 0)
                                {
                                    dict.Add("更换联系人负责人", ReplacContactToUser(CustContactID.Substring(0, CustContactID.Length - 1), ActionUser, FToUserID, IsSaveContactTeam, false));
                                }
                                else
                                {
                                    dict.Add("更换联系人负责人", "该客户无绑定联系人");
                                }
                            }

                            if (IsContainSaleLead == "true")
                            {
                                // FOR XML PATH('') joins the distinct FSaleLead values, each
                                // prefixed by a comma, and STUFF drops the first character.
                                // Example: 3 and 9 give ",3,9", which becomes "3,9". With no
                                // values the result is NULL.
                                DataTable dt = sqlHelper.ExecuteQuery("  select stuff((select distinct ','+convert(varchar,FSaleLead) from crm_Customer where FID in(" + CustomerID + ") for xml path('')),1,1,'')  ", CommandType.Text);

                                // DBNull.ToString() is "", so the empty-string test already
                                // catches the NULL case.
                                if (dt.Rows[0][0] != null && dt.Rows[0][0].ToString() != "" && dt.Rows[0][0] != DBNull.Value)
                                {
                                    dict.Add("更换销售线索负责人", ReplacSaleLeadToUser(dt.Rows[0][0].ToString(), ActionUser, FToUserID, IsSaveSaleLeadTeam, false));
                                }
                                else
                                {
                                    dict.Add("更换销售线索负责人", "该客户无绑定销售线索");
                                }

                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    // When permission is refused, its text is the dictionary's only entry.
                    dict.Add("提示", IsBan);
                }
            }
            return dict;
        }
        /// <summary>
        /// 分页查询客户负责人的工作圈，每页10条
        /// </summary>
        /// <param name="CustomerID">客户ID</param>
        /// <param name="pageIndex">第几页</param>
        /// <returns></returns>
        public DataSet QueryCustomerWorkCircle(int CustomerID, int pageIndex)
        {
            // Callers pass 1-based pages. Page 1 becomes 0 and selects num>0, rows 1–10; page 3
            // selects num>20, rows 21–30.
            pageIndex--;
            string sqlQuery = "if object_id('tempdb..#table') is not null Begin" + Environment.NewLine + @"
            drop table #table" + Environment.NewLine + @"
            End" + Environment.NewLine;

            // Posts come from the customer's current owner, numbered newest first. FIsLike counts
            // likes from any user, IsCollection counts the owner's bookmark of the post, and
            // IsDelete counts posts that belong to the owner.
            sqlQuery += @"select tt.*,t2.FName,t3.FHeadPortraitUrl,(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID) FIsLike,
            (select count(1) from crm_Collection where FWorkCircleID=tt.FID and FUserID=(select FToUser from crm_Customer where FID=@CustomerID)) IsCollection,
            (select count(1) from crm_WorkCircle where FUserID=(select FToUser from crm_Customer where FID=@CustomerID) and FID=tt.FID) IsDelete,ROW_NUMBER()over(order by tt.FDateTime desc) num into #table
            from  crm_WorkCircle tt left join t_User t2 on tt.FUserID=t2.FID left join crm_User t3 on tt.FUserID=t3.FID  where tt.FUserID=(select FToUser from crm_Customer where FID=@CustomerID) order by tt.FDateTime desc  ";

            // Every later result set limits itself to the same page slice with the same num test.
            // The result sets come in this order: posts, top-level comments, attachments, images,
            // replies, likers. Callers index Tables by that position.
            sqlQuery += "select top 10 * from #table where num>10*" + pageIndex.ToString();
            // CanDelete is 1 when the comment was written by the owner or sits on one of the
            // owner's posts. Top-level comments have FReplyID NULL; replies have a value and also
            // carry the replied-to user's name and avatar.
            sqlQuery += Environment.NewLine + @"--查询一级评论   
            select t1.*,t2.FName,(select FHeadPortraitUrl from crm_User where FID=t1.FUserID) FHeadPortraitUrlOne,(select count(1) from crm_WorkCircleComment where (FUserID=(select FToUser from crm_Customer where FID=@CustomerID) or FWorkCircleID 
            in(select FID from crm_WorkCircle where FUserID=(select FToUser from crm_Customer where FID=@CustomerID))) and FID=t1.FID) CanDelete from crm_WorkCircleComment t1 left join t_User t2 on t1.FUserID=t2.FID where t1.FWorkCircleID in
            (select top 10 FID from #table where num>10*" + pageIndex.ToString() + ") and FReplyID is null " + Environment.NewLine + @"--查询附件 
            select * from crm_EnclosurePath where FWorkCircleID in(select top 10 FID from #table where num>10*" + pageIndex.ToString() + ") " + Environment.NewLine + @"--查询图片路径  
            select * from crm_ImagePath where FWorkCircleID in(select top 10 FID from #table where num>10*" + pageIndex.ToString() + ") " + Environment.NewLine + @"--查询非一级评论  
            select t1.*,t2.FName,(select FName from t_User where FID =t1.FReplyUserID) FReplyUserName,(select FHeadPortraitUrl from crm_User where FID=t1.FUserID) FHeadPortraitUrlOne,
            (select FHeadPortraitUrl from crm_User where FID=t1.FReplyUserID) FHeadPortraitUrlTwo,(select count(1) from crm_WorkCircleComment where (FUserID=(select FToUser from crm_Customer where FID=@CustomerID) or FWorkCircleID 
            in(select FID from crm_WorkCircle where FUserID=(select FToUser from crm_Customer where FID=@CustomerID))) and FID=t1.FID) CanDelete from crm_WorkCircleComment t1 left join t_User t2 on t1.FUserID=t2.FID where t1.FWorkCircleID in 
            (select top 10 FID from #table where num>10*" + pageIndex.ToString() + ") and FReplyID is not null " + Environment.NewLine + @" --点赞的人
            select tl.*,(select FName from t_User where FID=tl.FUserID) FName,(select FHeadPortraitUrl from crm_User where FID=tl.FUserID) FHeadPortraitUrl 
            from crm_Like tl where FWorkCircleID in(select top 10 FID from #table where num>10*" + pageIndex.ToString() + ") " + Environment.NewLine + @"
            drop table #table ";

            SqlParameter[] paramArray ={
                                           new SqlParameter("@CustomerID", CustomerID)
                                       };

            return sqlHelper.GetDataSet(sqlQuery, paramArray, CommandType.Text);
        }

        /// <summary>
        /// 查询客户分配和团队成员分配能分配到的员工列表
        /// </summary>
        /// <param name="Page">第几页</param>
        /// <param name="Limit">每页显示条数</param>
        /// <param name="Filter">过滤条件</param>
        /// <param name="Search">搜索</param>
        /// <returns></returns>
        public DataSet QueryUsersList(int Page, int Limit, string Filter, string Search, string ExcludeUser)
        {
            // The page is 1-based on input and 0-based for the num offset below.
            Page = Page - 1;
            Filter = " 1=1 ";
            string FSearchFilter = " 1=1 ";
            // A blank or whitespace-only search is treated as no search. @Search is still sent
            // below as "%...%" but is only referenced when this filter is used.
            if (Search != null && Search.Trim() != "")
            {
                FSearchFilter = @" (t1.FNumber like @Search or t1.FName like @Search or t1.FMobilePhone like @Search or t1.FEmail like @Search or t1.FBillerDate like @Search or t1.FDescription like @Search 
or t1.FWeChatOpenKey like @Search or exists(select 1 from crm_OrgStructureEntry te inner join crm_OrgStructure t2 on t2.FID=te.FID where te.FUserID=t1.FID and t2.FName like @Search) or t4.FName like @Search) ";
            }
            // Excluded ids are pasted into a NOT IN list, so they must pass TestIsInt; an empty
            // string skips the exclusion.
            if (ExcludeUser != "" && TestIsInt(ExcludeUser))
            {
                FSearchFilter = " t1.FID not in(" + ExcludeUser + ") and " + FSearchFilter;
            }
            string sqlQuery = "if object_id('tempdb..#table') is not null Begin " + Environment.NewLine + @" 
                    drop table #table " + Environment.NewLine + @" 
                    End " + Environment.NewLine;
            // FDepartmentName lists, comma-separated, each org unit the user belongs to. Each
            // entry is prefixed by the name of the top-level unit (FParentID 0) that shares its
            // FCreateOrgID. Rows are numbered by FID descending for paging.
            sqlQuery += @"
select t1.FID,t1.FNumber,t1.FName,t1.FMobilePhone,t1.FEmail,
(select FName from t_User where FID=t1.FBillerID) FBillerName,
t1.FBillerDate,t1.FDescription,
stuff((select ','+tog.FName+co.FName from crm_OrgStructure co left join crm_OrgStructure tog on co.FCreateOrgID=tog.FCreateOrgID and tog.FParentID=0 where exists(select FID from crm_OrgStructureEntry where FUserID=t1.FID and FID=co.FID) for xml path('')),1,1,'') FDepartmentName,
ROW_NUMBER()over(order by t1.FID desc) num into #table 
from t_User t1 
left join t_User t4 on t4.FID = t1.FBillerID 
where " + FSearchFilter + " and " + Filter + " order by t1.FID desc " + Environment.NewLine;
            // This returns two result sets: the total match count, then one page. Example: Page 2
            // and Limit 20 give offset 20, so rows 21–40 are returned.
            sqlQuery += " select count(1) [count] from #table " + Environment.NewLine + @" 

select top " + Limit.ToString() + " * from #table tt where tt.num>" + (Page * Limit).ToString();
            sqlQuery += "drop table #table ";

            SqlParameter[] paramArray ={
                                           new SqlParameter("@Search", "%" + Search + "%")
                                       };

            return sqlHelper.GetDataSet(sqlQuery, paramArray, CommandType.Text);
        }

        /// <summary>
        /// 公海池列表数据查询
        /// </summary>
        /// <param name="FKuai">我的公海池=-1，我管理的公海池=-3，我负责的公海池=-2</param>
        /// <param name="Search">输入框搜索值</param>
        /// <param name="Page">第几页</param>
        /// <param name="Limit">一页多少行</param>
        /// <param name="Filter"></param>
        /// <returns></returns>
        public DataSet QuerySaleLeadSeaList(int FKuai, string Search, int Page, int Limit, string Filter, int FUser)
        {
            Page = Page - 1;
            Filter = " 1=1 ";
            string FSearchFilter = " 1=1 ";
            if (Search != null && Search.Trim() != "")
            {
                FSearchFilter = @" (t1.FName like @Search or t1.FNumber like @Search or t1.FBillerDate like @Search or t1.FModifierDate like @Search or t2.FName like @Search or  t3.FName like @Search or  t4.FName like @Search or t6.FName like @Search )";
            }
            string sqlQuery = "if object_id('tempdb..#table') is not null Begin " + Environment.NewLine + @" 
            drop table #table " + Environment.NewLine + @" 
            End " + Environment.NewLine;

            string sqlQuery2 = ""; //权限过滤条件
            // FKuai picks the visibility rule: -1 means owner or manager, -2 means owner only, -3
            // means manager only. Any other value yields 1=2, giving an empty list and a count of
            // 0.
            if (FKuai == -1)
            {
                sqlQuery2 = "(t1.FToUser=@FUser or t1.FID in(select FID from crm_SaleLeadSeaManageUser where FUserID=@FUser)) ";
            }
            else if (FKuai == -2)
            {
                sqlQuery2 = "t1.FToUser=@FUser";
            }
            else if (FKuai == -3)
            {
                sqlQuery2 = "t1.FID in(select FID from crm_SaleLeadSeaManageUser where FUserID=@FUser)";
            }
            else
            {
                sqlQuery2 = "1=2";
            }

            // Joining managers (t5/t6) repeats a sea once per manager so the search can match a
            // manager's name. DENSE_RANK gives every repeated row of one sea the same num, so
            // DISTINCT folds them into one row. As a result, num counts seas rather than joined
            // rows, and paging stays correct.
            sqlQuery += @"
            select distinct t1.FID,t1.FName,t1.FNumber,t1.FMax FLeadQty,t1.FBillerDate,t1.FModifierDate,t2.FName FToUserName,t3.FName FBillerIDName,t4.FName FModifierName,
            stuff((select ','+FName from t_User where FID in(select FUserID from crm_SaleLeadSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUser,
            DENSE_RANK()over(order by t1.FID desc) num into #table 
            from crm_SaleLeadSea t1 
            left join t_User t2 on t2.FID=t1.FToUser 
            left join t_User t3 on t3.FID=t1.FBillerID 
            left join t_User t4 on t4.FID=t1.FModifierID 
            left join crm_SaleLeadSeaManageUser t5 on t5.FID=t1.FID 
            left join t_User t6 on t5.FUserID=t6.FID where " + sqlQuery2 + " and " + FSearchFilter + " and " + Filter + " order by t1.FID desc " + Environment.NewLine + @"  

            select count(1) [count] from #table " + Environment.NewLine + @" 

            select top " + Limit.ToString() + " * from #table tt where tt.num>" + (Page * Limit).ToString();
            sqlQuery += "drop table #table ";

            SqlParameter[] paramArray ={
                                           new SqlParameter("@Search", "%" + Search + "%"),
                                           new SqlParameter("@FUser",FUser)
                                       };

            return sqlHelper.GetDataSet(sqlQuery, paramArray, CommandType.Text);
        }
        /// <summary>
        /// 查询已套格式此销售线索公海池信息
        /// </summary>
        /// <param name="LeadID">ID</param>
        /// <returns></returns>
        public DataSet QueryOneSaleLeadSea(int LeadID)
        {
            // The query returns at most one row. It holds manager and member names with matching
            // comma-separated id lists, the number of sale leads in the sea as CustomerNum, and
            // the raw rule columns for the edit form.
            string sqlQuery = @"
            select t1.FID,t1.FName,t1.FNumber,t1.FMax FLeadQty,t1.FBillerDate,t1.FModifierDate,(select FName from t_User where FID=t1.FToUser) FToUserName,(select FName from t_User where FID=t1.FBillerID) FBillerIDName,
            stuff((select ','+FName from t_User where FID in(select FUserID from crm_SaleLeadSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUser,
            stuff((select ','+convert(varchar,FID) from t_User where FID in(select FUserID from crm_SaleLeadSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUserNumber,
            stuff((select ','+FName from t_User where FID in(select FUserID from crm_SaleLeadSeaLeaguerUser where FID=t1.FID) for xml path('')),1,1,'') FLeaguerUser,
            stuff((select ','+convert(varchar,FID) from t_User where FID in(select FUserID from crm_SaleLeadSeaLeaguerUser where FID=t1.FID) for xml path('')),1,1,'') FLeaguerUserNumber,
            (select count(1) from crm_SaleLead where FToSeaID=t1.FID) CustomerNum,(select FName from t_User where FID=t1.FModifierID) FModifierName,FGoAndGetRule,FGetRule,FMax,FClearRule1,FClearRule2,FReturnRule1,FReturnRule2,FTransferRule
            from crm_SaleLeadSea t1 where t1.FID=@LeadID order by t1.FID desc";

            SqlParameter[] paramArray ={
                                           new SqlParameter("@LeadID", LeadID)
                                       };

            return sqlHelper.GetDataSet(sqlQuery, paramArray, CommandType.Text);
        }

        /// <summary>
        /// 对销售线索公海池进行新增或修改
        /// </summary>
        /// <param name="_action">操作类型</param>
        /// <param name="LeadID">修改类型，销售线索公海池ID</param>
        /// <param name="FUserID">操作者ID</param>
        /// <param name="Data">套格式数据</param>
        /// <returns></returns>
        public string OperationOneSaleLeadSea(string _action, int LeadID, int FUserID, string Data)
        {
            try
            {
                // Data must parse to a JSON object; anything else throws, and the outer catch
                // returns the exception message.
                JObject jo = (JObject)JsonConvert.DeserializeObject(Data);
                // Follow-up statements are queued here. Each key is a fresh array holding a Guid
                // and the SQL text, and each value is that statement's parameters or null.
                Dictionary<Object[], SqlParameter[]> dict = new Dictionary<object[], SqlParameter[]>();

                string sql = "";

                // Only the two exact action strings are accepted; any other value returns the
                // parameter error before any database work.
                if (_action == "新增")
                {
                    // SCOPE_IDENTITY yields the new sea id, and the update branch selects @LeadID,
                    // so both branches return the sea's id.
                    sql = @"insert into crm_SaleLeadSea(FNumber,FName,FToUser,FBillerID,FBillerDate,FGoAndGetRule,FGetRule,FMax,FClearRule1,FClearRule2,FReturnRule1,FReturnRule2,FTransferRule) values(@Number,@Name,@UserID,@UserID,@Time,@FGoAndGetRule,@FGetRule,@FMax,@FClearRule1,@FClearRule2,@FReturnRule1,@FReturnRule2,@FTransferRule) ;
                    SELECT SCOPE_IDENTITY()" + Environment.NewLine;
                }
                else if (_action == "修改")
                {
                    sql = @"update crm_SaleLeadSea set FNumber=@Number,FName=@Name,FModifierID=@UserID,FModifierDate=@Time,FGoAndGetRule=@FGoAndGetRule,FGetRule=@FGetRule,FMax=@FMax,FClearRule1=@FClearRule1,FClearRule2=@FClearRule2,FReturnRule1=@FReturnRule1,FReturnRule2=@FReturnRule2,FTransferRule=@FTransferRule where FID=@LeadID ;
                    select @LeadID" + Environment.NewLine;
                }
                else
                {
                    return "参数异常";
                }
                // Form values are normalised here. FGoAndGetRule becomes 1 for anything but "0".
                // FGetRule keeps "0" or else takes the day count text. FMax and the return rules
                // treat "" as 0, and checkbox fields map "on" to 1. A missing key throws on
                // ToString, and non-numeric text throws on Convert; both reach the outer catch.
                SqlParameter[] param ={
                                          new SqlParameter("@Number",jo["number"].ToString()),
                                          new SqlParameter("@Name",jo["name"].ToString()),
                                          new SqlParameter("@UserID",FUserID),
                                          new SqlParameter("@Time",DateTime.Now),

                                          new SqlParameter("@LeadID",LeadID),                   
                                          new SqlParameter("@FGoAndGetRule",jo["FGoAndGetRule"].ToString()=="0"?0:1),                    
                                          new SqlParameter("@FGetRule",jo["FGetRule"].ToString()=="0"?"0":jo["FGetRuleDay"].ToString()),   
                                          new SqlParameter("@FMax",jo["FMax"].ToString()==""?0:Convert.ToInt32(jo["FMax"].ToString())),
                                          new SqlParameter("@FClearRule1",jo["FClearRule1"].ToString()=="on"?1:0),              
                                          new SqlParameter("@FClearRule2",jo["FClearRule2"].ToString()=="on"?1:0),                
                                          new SqlParameter("@FReturnRule1",jo["FReturnRule1"].ToString()==""?0:Convert.ToInt32(jo["FReturnRule1"].ToString())), 
                                          new SqlParameter("@FReturnRule2",jo["FReturnRule2"].ToString()==""?0:Convert.ToInt32(jo["FReturnRule2"].ToString()) ),
                                          new SqlParameter("@FTransferRule",jo["FTransferRule"].ToString()=="on"?1:0)   
                                      };

                // {0} is left unformatted in the FID position, while the main statement selects
                // the sea id. Clearing managers and members first makes the inserts queued after
                // them replace both lists rather than add to them.
                string delSaleLeadSeaManageUser = @"delete from crm_SaleLeadSeaManageUser where FID={0}";
                dict.Add(new object[] { Guid.NewGuid(), delSaleLeadSeaManageUser }, null);

                string delSaleLeadSeaLeaguerUser = @"delete crm_SaleLeadSeaLeaguerUser where FID={0}";
                dict.Add(new object[] { Guid.NewGuid(), delSaleLeadSeaLeaguerUser }, null);


                string sql2 = "";
                List<SqlParameter> paramList2 = new List<SqlParameter>();
                // Example: "3,8" builds "select {0},@FUserID0 union all select {0},@FUserID1" with
                // the values "3" and "8". An empty string still splits into one element, so one
                // row with an empty value is queued.
                string[] strs2 = jo["ManageUser"].ToString().Split(',');
                for (int i = 0; i < strs2.Length; i++)
                {
                    if (sql2 == "")
                    {
                        sql2 = @"select {0},@FUserID" + i.ToString() + Environment.NewLine;
                    }
                    else
                    {
                        sql2 = sql2 + "union all select {0},@FUserID" + i.ToString() + Environment.NewLine;
                    }
                    paramList2.Add(new SqlParameter("@FUserID" + i.ToString(), strs2[i]));
                }
                if (sql2 != "")
                {
                    string ManageUserUpdate = @"insert into crm_SaleLeadSeaManageUser(FID,FUserID)" + sql2;
                    dict.Add(new object[] { Guid.NewGuid(), ManageUserUpdate }, paramList2.ToArray());
                }


                string sql3 = "";
                List<SqlParameter> paramList3 = new List<SqlParameter>();
                // The members list uses the same @FUserID0… names as the manager list, but each
                // list has its own parameter array.
                string[] strs3 = jo["LeaguerUser"].ToString().Split(',');
                for (int i = 0; i < strs3.Length; i++)
                {
                    if (sql3 == "")
                    {
                        sql3 = @"select {0},@FUserID" + i.ToString() + Environment.NewLine;
                    }
                    else
                    {
                        sql3 = sql3 + "union all select {0},@FUserID" + i.ToString() + Environment.NewLine;
                    }
                    paramList3.Add(new SqlParameter("@FUserID" + i.ToString(), strs3[i]));
                }
                if (sql3 != "")
                {
                    string LeaguerUserUpdate = @"insert into crm_SaleLeadSeaLeaguerUser(FID,FUserID)" + sql3;
                    dict.Add(new object[] { Guid.NewGuid(), LeaguerUserUpdate }, paramList3.ToArray());
                }

                try
                {
                    // A result above zero means "OK". A non-numeric result or a failing save gives
                    // "Fail"; parse and field errors were already turned into their message by the
                    // outer catch.
                    return Convert.ToInt32(sqlHelper.ActionSaveData(sql, param, dict)) > 0 ? "OK" : "Fail";
                }
                catch
                {
                    return "Fail";
                }

            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// 删除某一个销售线索公海池
        /// </summary>
        /// <param name="SeaID">公海池ID</param>
        /// <returns></returns>
        public string DeleteSaleLeadSea(string SeaID, int FUser)
        {
            // SeaID is pasted into the IN lists, so it must pass TestIsInt; a comma-separated list
            // deletes several seas.
            if (TestIsInt(SeaID))
            {
                // The whole delete runs as one transaction. It removes the sea rows, their members
                // and managers, then detaches sale leads by setting FToSeaID to 0.
                string sqlQuery = @"begin transaction t_DeleteSaleLeadSea " + Environment.NewLine;

                sqlQuery += @" delete from crm_SaleLeadSea where FID in(" + SeaID + ") " + Environment.NewLine; //1.删除主表
                sqlQuery += @" delete from crm_SaleLeadSeaLeaguerUser where FID in(" + SeaID + ") " + Environment.NewLine; //2.删除公海池成员
                sqlQuery += @" delete from crm_SaleLeadSeaManageUser where FID in(" + SeaID + ") " + Environment.NewLine; //3.删除公海池管理员
                sqlQuery += @" update crm_SaleLead set FToSeaID=0 where FToSeaID in(" + SeaID + ")  " + Environment.NewLine; //4.清除销售线索所属公海池
                sqlQuery += @" if @@ERROR!=0  
	                    rollback transaction  
                    else   
	                    commit transaction t_DeleteSaleLeadSea ";
                // A returned count of 0 or less, as when no listed sea exists and no lead points
                // at one, is reported as a failure.
                int result = sqlHelper.ExecuteNonQuery(sqlQuery, CommandType.Text);
                if (result <= 0)
                {
                    return "操作失败";
                }
                else
                {
                    return "OK";
                }
            }
            return "参数异常";
        }



    }
}
