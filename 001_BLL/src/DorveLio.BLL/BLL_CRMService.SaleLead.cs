/*
 * Implements the sales-lead part of the CRM service by building T-SQL text and running it through
 * sqlHelper, returning either DataSets or short status strings. The paged list queries stage
 * matching rows in a #table temp table numbered by ROW_NUMBER, then return a total count and one
 * page from it. Edit, delete, return, distribute and transfer first call IsBanAndPower and pass
 * its message straight back unless it is "OK". Claiming, distributing and transferring run quota
 * and five-second recent-change checks inside the SQL. They answer with either an ErrorType row or
 * a row count, and the C# side turns that into "OK" or an error string.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DorveLio.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DorveLio.Module;
using DorveLio.BLL;
using DorveLio.Help;
using System.Data.Sql;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;

namespace DorveLio.BLL
{
    public partial class BLL_CRMService
    {
        /// <summary>
        /// Returns a DataSet with two tables: the total number of matching leads, then one page of
        /// them ordered by FID descending. FKuai picks which subset of the user's leads is shown.
        /// </summary>
        public DataSet QuerySaleLeadList(int FKuai, string Search, int FUserID, int Page, int Limit, string Filter)
        {
            // Page arrives 1-based and becomes a zero-based page index; with Page 3 and Limit 20
            // the last query keeps rows whose num is greater than 40, i.e. rows 41 to 60.
            Page -= 1;
            Filter = " 1=1 ";
            string KuaiFilter = "";

            // A blank or null Search leaves the always-true " 1=1 ", so every clause can be joined
            // with "and" unconditionally; otherwise one @Search pattern is matched against the
            // lead's text columns and the source name from t2.
            string SearchFilter = " 1=1 ";
            if (Search != null && Search.Trim() != "")
            {
                SearchFilter = @" (t1.FNumber like @Search or t1.FName like @Search or t1.FCompanyName like @Search or t1.FDeptName like @Search or t1.FPost like @Search or t1.FAddress like @Search 
                or t1.FPhone like @Search or t1.FMobilePhone like @Search or t1.FEmail like @Search or t1.FWebSite like @Search or t2.FName like @Search)  ";
            }

            // Drops any #table left on the connection so the following select ... into #table does
            // not fail because the table already exists.
            string SqlQuery = @"if object_id('tempdb..#table') is not null Begin " + Environment.NewLine
                              + @" 
            drop table #table " + Environment.NewLine
                              + @" 
            End " + Environment.NewLine;
            // Each FKuai value narrows the base visibility rule used in the main query, which
            // already requires the user to be the owner or a team member. -1 repeats that rule, -2
            // keeps owned leads only, and -3 keeps team-member leads only.
            if (FKuai == -1)
            {
                KuaiFilter = "(t1.FToUser=@FUserID or t1.FID in(select FID from crm_SaleLeadTeam where FUserID=@FUserID))";
            }
            else if (FKuai == -2)
            {
                KuaiFilter = "t1.FToUser=@FUserID";
            }
            else if (FKuai == -3)
            {
                KuaiFilter = "t1.FID in(select FID from crm_SaleLeadTeam where FUserID=@FUserID)";
            }
            else if (FKuai == -4)
            {
                // -4 keeps owned leads received more than 7 days ago that have no crm_WorkCircle
                // row of FType 1 and FVisitType 1 pointing at them within the last 7 days. A lead
                // received 10 days ago with its only such record 9 days ago is kept.
                KuaiFilter = @"t1.FToUser=@FUserID and DateDiff(dd,FGetTime,getdate())>7 
                and (select COUNT(1) from crm_WorkCircle where FType=1 and FVisitType=1 
                and FvisitObject=t1.FID and DateDiff(dd,FDateTime,getdate())<=7)<1";
            }
            else
            {
                // Any other FKuai value becomes an always-false clause, so the count is 0 and the
                // page is empty rather than an error.
                KuaiFilter = "1=2";
            }
            // The ROW_NUMBER is computed in the same FID-descending order as the page query
            // expects, so num runs 1..N over the filtered set and paging is a plain range on num.
            // The three statements come back as three result sets, but select ... into produces
            // none, so table 0 is the count and table 1 is the page.
            SqlQuery += @"
            select t1.FID,t1.FNumber,t1.FName,t1.FCompanyName,t1.FDeptName,t1.FPost,t1.FAddress,t1.FPhone,t1.FMobilePhone,t1.FEmail,t1.FWebSite,t2.FName FFormName,t1.FBan,
            (select FName from t_User where FID=t1.FToUser) FToUserName,
            ROW_NUMBER()over(order by t1.FID desc) num  
            into #table from crm_SaleLead t1 
            left join 
            (select tt.FID,tt.FNumber,tt.FName from t_SubMessage tt
            inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
            where t1.FBillID=23 and t1.FKey=1007) t2 on t2.FID=t1.FForm
            where (t1.FToUser=@FUserID or t1.FID in(select FID from crm_SaleLeadTeam where FUserID=@FUserID)) 
            and " + KuaiFilter + @" and " + SearchFilter + @" and " + Filter + @" order by t1.FID desc " + Environment.NewLine + @"  

            select count(1) [count] from #table " + Environment.NewLine + @" 

            select top " + Limit.ToString() + " * from #table tt where tt.num>" + (Page * Limit).ToString();
            SqlQuery += @"drop table #table ";
            // The "%" wrapping turns Search into a contains-match; with a null Search the pattern
            // is "%%", but it is only referenced when SearchFilter uses it.
            SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@Search",("%"+Search+"%")),
                new SqlParameter("@FUserID",FUserID)
            };
            return sqlHelper.GetDataSet(SqlQuery, parms, CommandType.Text);
        }

        /// <summary>
        /// Loads one lead with every column plus display names for its id columns. The left joins
        /// keep the lead when a referenced row is missing, leaving that name null. An unknown
        /// LeadID yields a table with no rows.
        /// </summary>
        public DataSet QueryOneSaleLead(int LeadID)
        {
            string SqlQuery = @"
            select t1.*,t2.FName FSexName,t3.FName FToSeaName,t4.FName FToUserName,t5.FName FBillerName,
            t6.FName FModifierName,t7.FName FFormName,t8.FName FBanerName
            from crm_SaleLead t1
            left join t_Sex t2 on t1.FSex=t2.FID
            left join crm_SaleLeadSea t3 on t1.FToSeaID=t3.FID
            left join t_User t4 on t1.FToUser=t4.FID
            left join t_User t5 on t1.FBillerID=t5.FID
            left join t_User t6 on t1.FModifierID=t6.FID
            left join 
            (select tt.FID,tt.FNumber,tt.FName from t_SubMessage tt
            inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
            where t1.FBillID=23 and t1.FKey=1007) t7 on t1.FForm=t7.FID
            left join t_User t8 on t1.FBanerID=t8.FID where t1.FID=" + LeadID.ToString();
            return sqlHelper.GetDataSet(SqlQuery, null, CommandType.Text);
        }

        /// <summary>
        /// Inserts or updates one lead from a JSON object and returns "OK" when at least one row
        /// changed, a permission message from IsBanAndPower, or a fixed failure string.
        /// </summary>
        public string OperationOneSaleLead(string _action, int LeadID, int FUserID, string Data, string FormPage)
        {
            JObject data = (JObject)JsonConvert.DeserializeObject(Data);
            string SqlQuery = "";
            // The insert branch writes a new row with FBillerID and FBillerDate set from the
            // caller and the current time.
            if (_action == "新增")
            {
                // When FormPage is not "salelead" the lead is created unowned with FGetStatus 0.
                // Otherwise the creator also becomes FToUser and FGetStatus is 1, so the new lead
                // appears at once in the creator's own list.
                if (FormPage != "salelead")
                {
                    SqlQuery = @"
                    insert into crm_SaleLead(FDeptID,FCompanyID,FNumber,FName,FSex,FCompanyName,FDeptName,FPost,FEquipment,FUseBrand,FUseModel,FToSeaID,FForm,FNote,FMobilePhone,FPhone,FEmail,FAddress,FPostalCode,FWebSite,FBillerID,FBillerDate,FGetStatus) values
                    (@FDeptID,@FCompanyID,@Number,@Name,@Sex,@CompanyName,@DeptName,@Post,@Equipment,@UseBrand,@UseModel,@Sea,@Form,@Note,@Mobile,@Phone,@Email,@Address,@Postal,@Url,@UserID,@Time,0)";
                }
                else
                {
                    SqlQuery = @"
                    insert into crm_SaleLead(FDeptID,FCompanyID,FNumber,FName,FSex,FCompanyName,FDeptName,FPost,FEquipment,FUseBrand,FUseModel,FToSeaID,FForm,FNote,FMobilePhone,FPhone,FEmail,FAddress,FPostalCode,FWebSite,FToUser,FBillerID,FBillerDate,FGetStatus) values
                    (@FDeptID,@FCompanyID,@Number,@Name,@Sex,@CompanyName,@DeptName,@Post,@Equipment,@UseBrand,@UseModel,@Sea,@Form,@Note,@Mobile,@Phone,@Email,@Address,@Postal,@Url,@UserID,@UserID,@Time,1)";
                }
            }
            else if (_action == "修改")
            {
                // Only the update branch is gated on IsBanAndPower; any answer other than "OK" is
                // returned unchanged as the method's result.
                string IsBan = IsBanAndPower("crm_SaleLead", "crm_SaleLeadTeam", FUserID, LeadID.ToString());
                if (IsBan == "OK")
                {
                    SqlQuery = @"
                    update crm_SaleLead set FDeptID=@FDeptID,FCompanyID=@FCompanyID,FNumber=@Number,FName=@Name,FSex=@Sex,FCompanyName=@CompanyName,FDeptName=@DeptName,FPost=@Post,FEquipment=@Equipment,FUseBrand=@UseBrand,
                    FUseModel=@UseModel,FToSeaID=@Sea,FForm=@Form,FNote=@Note,FMobilePhone=@Mobile,FPhone=@Phone,FEmail=@Email,FAddress=@Address,FPostalCode=@Postal,FWebSite=@Url,FModifierID=@UserID,FModifierDate=@Time   
                    where FID=@LeadID " + Environment.NewLine;
                }
                else
                {
                    return IsBan;
                }
            }
            else
            {
                // An _action matching neither branch returns before Data is used for SQL.
                return "参数异常";
            }
            // The same parameter array serves both the insert and the update. Empty strings become
            // DBNull so the columns are stored as NULL. FDeptVal and companyid go through
            // Convert.ToInt32, which throws on an empty or non-numeric value. A key missing from
            // the JSON gives a null token, and calling ToString on it throws.
            SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@FDeptID",Convert.ToInt32(data["FDeptVal"].ToString())),
                new SqlParameter("@FCompanyID",Convert.ToInt32(data["companyid"].ToString())),
                new SqlParameter("@Number",data["number"].ToString()==""?DBNull.Value:(object)data["number"].ToString()),
                new SqlParameter("@Name",data["name"].ToString()==""?DBNull.Value:(object)data["name"].ToString()),
                new SqlParameter("@Sex",data["sex"].ToString()==""?DBNull.Value:(object)data["sex"].ToString()),
                new SqlParameter("@CompanyName",data["CompanyName"].ToString()==""?DBNull.Value:(object)data["CompanyName"].ToString()),
                new SqlParameter("@DeptName",data["DeptName"].ToString()==""?DBNull.Value:(object)data["DeptName"].ToString()),
                new SqlParameter("@Post",data["Post"].ToString()==""?DBNull.Value:(object)data["Post"].ToString()),
                new SqlParameter("@Equipment",data["Equipment"].ToString()==""?DBNull.Value:(object)data["Equipment"].ToString()),
                new SqlParameter("@UseBrand",data["UseBrand"].ToString()==""?DBNull.Value:(object)data["UseBrand"].ToString()),
                new SqlParameter("@UseModel",data["UseModel"].ToString()==""?DBNull.Value:(object)data["UseModel"].ToString()),
                new SqlParameter("@Sea",data["Sea"].ToString()==""?DBNull.Value:(object)data["Sea"].ToString()),
                new SqlParameter("@Form",data["Form"].ToString()==""?DBNull.Value:(object)data["Form"].ToString()),
                new SqlParameter("@Note",data["Note"].ToString()==""?DBNull.Value:(object)data["Note"].ToString()),
                new SqlParameter("@Mobile",data["mobile"].ToString()==""?DBNull.Value:(object)data["mobile"].ToString()),
                new SqlParameter("@Phone",data["phone"].ToString()==""?DBNull.Value:(object)data["phone"].ToString()),
                new SqlParameter("@Email",data["email"].ToString()==""?DBNull.Value:(object)data["email"].ToString()),
                new SqlParameter("@Address",data["address"].ToString()==""?DBNull.Value:(object)data["address"].ToString()),
                new SqlParameter("@Postal",data["Postal"].ToString()==""?DBNull.Value:(object)data["Postal"].ToString()),
                new SqlParameter("@Url",data["url"].ToString()==""?DBNull.Value:(object)data["url"].ToString()),
                new SqlParameter("@UserID",FUserID),
                new SqlParameter("@Time",DateTime.Now),
                new SqlParameter("@LeadID",LeadID)
            };
            // ExecuteNonQuery's affected-row count is the only success signal; an update whose FID
            // matches no row returns 0 and yields the failure string.
            if (sqlHelper.ExecuteNonQuery(SqlQuery, parms, CommandType.Text) > 0)
            {
                return "OK";
            }
            else
            {
                return "操作失败";
            }
        }

        /// <summary>
        /// Deletes the given leads and their team rows together, returning "OK", a permission
        /// message, a fixed failure string or an exception message.
        /// </summary>
        public string DeleteSaleLead(string LeadID, int FUserID)
        {
            string result = "";
            if (TestIsInt(LeadID))
            {
                string IsBan = IsBanAndPower("crm_SaleLead", "crm_SaleLeadTeam", FUserID, LeadID);
                if (IsBan == "OK")
                {
                    // LeadID is placed as text inside IN (...). @Error captures the status of the
                    // first delete because @@ERROR is reset by every statement. The final test
                    // adds it to the second delete's status, so a failure in either rolls both
                    // back and selects 0; otherwise it selects 1 and commits.
                    string SqlStr = @"
                        begin tran 
                            delete from crm_SaleLead where FID in(" + LeadID + @") 
                            declare @Error int=@@ERROR
                            delete from crm_SaleLeadTeam where FID in(" + LeadID + @") 
                        if @@ERROR+@Error!=0  
                        	begin
                        		select 0
                        		rollback tran 
                        		return 
                        	end
                        else  
                        	begin
                        		select 1
                        		commit tran
                        		return 
                        	end ";
                    try
                    {
                        DataSet ds = sqlHelper.GetDataSet(SqlStr, null, CommandType.Text);
                        // Reads the first cell of the first result set, 1 for commit and 0 for
                        // rollback; no result set at all is also treated as failure.
                        result = ds.Tables.Count > 0 ? Convert.ToInt32(ds.Tables[0].Rows[0][0]) > 0 ? "OK" : "操作失败" : "操作失败";
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                    }
                }
                else
                {
                    return IsBan;
                }
            }
            else
            {
                return "参数异常";
            }
            return result;
        }

        /// <summary>
        /// Pages through leads in the lead pools (crm_SaleLeadSea) that the user may see,
        /// optionally limited to one pool, using the same count-then-page layout and 1-based Page
        /// as QuerySaleLeadList.
        /// </summary>
        public DataSet QuerySaleLeadSeaLeadList(int Sea, int FUserID, int Page, int Limit, string Filter, string Search)
        {
            Page -= 1;
            Filter = " 1=1 ";
            string SearchFilter = " 1=1 ";
            if (Search != null && Search.Trim() != "")
            {
                SearchFilter = @" (t1.FNumber like @Search or t1.FName like @Search or t1.FCompanyName like @Search or t1.FDeptName like @Search or t1.FPost like @Search or t1.FAddress like @Search or t1.FPhone like @Search 
                or t1.FMobilePhone like @Search or t1.FEmail like @Search or t1.FWebSite like @Search  or t2.FName like @Search)  ";
            }
            // Sea -1 means all pools; @Sea is still sent as a parameter either way.
            if (Sea != -1)
            {
                SearchFilter += " and FToSeaID=@Sea ";
            }
            else
            {
                SearchFilter = SearchFilter ?? "";
            }
            string SqlQuery = @"if object_id('tempdb..#table') is not null Begin " + Environment.NewLine
                              + @" 
            drop table #table " + Environment.NewLine
                              + @" 
            End " + Environment.NewLine;
            // A lead is visible when the user's id equals that of the user numbered
            // 'administrator', or the user manages or owns the lead's pool. It is also visible
            // when the lead is unowned (FToUser 0 or NULL) or owned by the user, or when the user
            // is on its team.
            SqlQuery += @"
            select t1.FID,t1.FNumber,t1.FName,t1.FCompanyName,t1.FDeptName,t1.FPost,t1.FAddress,t1.FPhone,t1.FMobilePhone,t1.FEmail,t1.FWebSite,t2.FName FFormName, 
            (select FName from crm_SaleLeadSea where FID=t1.FToSeaID) FToSeaName,ROW_NUMBER()over(order by t1.FID desc) num into #table from crm_SaleLead t1 left join 
            (select tt.FID,tt.FNumber,tt.FName from t_SubMessage tt inner join t_ItemClass t1 on tt.FItemClassID=t1.FID where t1.FBillID=23 and t1.FKey=1007) t2 on t2.FID=t1.FForm  
            where " + Filter + @" and (@FUserID=(select FID from t_User where FNumber='administrator') or FToSeaID in(select FID from crm_SaleLeadSeaManageUser where FUserID=@FUserID) or FToSeaID in(select FID from crm_SaleLeadSea where FToUser=@FUserID)  or  
            (FToUser=0 or FToUser is null or FToUser=@FUserID) or t1.FID in(select FID from crm_SaleLeadTeam where FUserID=@FUserID)) and " + SearchFilter + @" order by t1.FID desc " + Environment.NewLine;
            SqlQuery += @" select count(1) [count] from #table " + Environment.NewLine;
            SqlQuery += @" select top " + Limit.ToString() + @" * from #table tt where tt.num>" + (Page * Limit).ToString() + " " + Environment.NewLine;
            SqlQuery += @"drop table #table ";
            SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@Sea",Sea),new SqlParameter("@Search",("%"+Search+"%")),new SqlParameter("@FUserID",FUserID)
            };
            return sqlHelper.GetDataSet(SqlQuery, parms, CommandType.Text);
        }

        /// <summary>
        /// Lets FUserID claim one or more pool leads. It returns the raw DataSet whose first table
        /// holds either ErrorType rows or a single num count; a LeadID rejected by TestIsInt gives
        /// an empty DataSet with no tables.
        /// </summary>
        public DataSet ReceiveSaleLead(string LeadID, int FUserID)
        {
            if (TestIsInt(LeadID))
            {
                // FLeadQty uses nullif so a pool FMax of 0 becomes NULL, and
                // LeadNumber+ReceiptNumber > NULL is never true, meaning no limit. Example: FMax
                // 10, the user already owns 8 in that pool and claims 3 from it, so 11 > 10
                // reports ExceedNumber with the pool name. The checks run in a fixed order: quota,
                // then any lead that already has an owner (DataCover), then any lead modified
                // within the last 5 seconds (TimeLack). Only when all three pass does the update
                // run, followed by the count of the selected leads.
                string SqlQuery = @"
                begin tran 
                    declare  @AscriptionNumber int,@ExceedNumber int,@TimeLack int,@Error int=0;;--1,用于获得已有负责人的线索，避免数据覆盖 2,超过个数 3,间隔时间是否超出 以下别名FCustQty:该线索池的限制人数量 , ReceiptNumber: 领取人在该线索池的已领取数量 , LeadNumber: 当次领取的所有线索在同一线索池的线索数量
                    if object_id('tempdb..#table') is not null Begin 
                    drop table #table 
                    End 
    	                select distinct t1.FModifierDate,FToSeaID,t1.FID,t1.FName,t1.FToUser,t2.FName FToSeaName,(select nullif(FMax,0) from crm_SaleLeadSea where FID=t1.FToSeaID) FLeadQty,(select COUNT(1) from crm_SaleLead where FToSeaID=t1.FToSeaID and FToUser=@FUserID) ReceiptNumber,
    	                (select COUNT(1) from crm_SaleLead where FToSeaID=t1.FToSeaID and FID in(" + LeadID + @") ) LeadNumber into #table from crm_SaleLead t1 left join crm_SaleLeadSea t2 on t2.FID=t1.FToSeaID where t1.FID in(" + LeadID + @") 

    	                select @ExceedNumber=COUNT(1) from #table where LeadNumber+ReceiptNumber>FLeadQty   
		                select @AscriptionNumber=COUNT(1) from #table where FID in(" + LeadID + @") and isnull(FToUser,0)<>0 
	                    select @TimeLack=COUNT(1) from #table where DATEADD(SECOND,5,FModifierDate)>GETDATE()

                        if @ExceedNumber>0 
    		                select distinct 'ExceedNumber' ErrorType,FToSeaName from #table where LeadNumber+ReceiptNumber>FLeadQty 
    	                else if @AscriptionNumber>0 
			                select distinct 'DataCover' ErrorType,FName,FToSeaName from #table 
	                else if @TimeLack>0 
		                select distinct 'TimeLack' ErrorType from #table  --时间不足 
    	                else 
		                begin  
    		                update crm_SaleLead set FGetStatus=1,FGetTime=getdate(),FToUser=@FUserID,FModifierDate=GETDATE(),FModifierID=@FUserID where FID in(" + LeadID + @")   
                            set @Error=@@ERROR
                            select COUNT(1) num from crm_SaleLead where FID in(" + LeadID + @")   
    	                end 
                    drop table #table 
                if @@ERROR+@Error!=0  
	                rollback tran 
                else   
	                commit tran 
                ";
                // Only @FUserID is bound; the lead ids are already embedded in the SQL text.
                SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@FUserID",FUserID)
                };
                return sqlHelper.GetDataSet(SqlQuery, parms, CommandType.Text);
            }
            else
            {
                return new DataSet();
            }
        }

        /// <summary>
        /// Gives leads back to the pool: clears the owner, stores Reason in FReturn and removes all
        /// team rows for those leads, all in one transaction.
        /// </summary>
        public string ReturnSaleLead(string LeadID, int FUserID, string Reason)
        {
            string result = "";
            if (TestIsInt(LeadID))
            {
                string IsBan = IsBanAndPower("crm_SaleLead", "crm_SaleLeadTeam", FUserID, LeadID);
                if (IsBan == "OK")
                {
                    // The update only touches leads whose FToUser is the caller, so selected leads
                    // owned by someone else keep their owner, while their team rows are still
                    // deleted. The result reflects only the error status: an update matching no
                    // rows still selects 1.
                    string SqlQuery = @"
                        begin tran 
                            update crm_SaleLead set  FReturn=@Reason,FToUser=null,FGetStatus=0,FModifierDate=GETDATE(),FModifierID=" + FUserID.ToString()
                                      + @" where FID in(" + LeadID + @") and FToUser=" + FUserID.ToString()
                                      + @"  
                            declare @Error int=@@ERROR
                            delete from crm_SaleLeadTeam where FID in(" + LeadID + @")
                        if @@ERROR+@Error<>0  
                        	begin
                        		select 0
                        		rollback tran 
                        		return 
                        	end
                        else  
                        	begin
                        		select 1
                        		commit tran
                        		return 
                        	end ";
                    // A null Reason is stored as an empty string.
                    SqlParameter[] parms = new SqlParameter[]{
                        new SqlParameter("@Reason",Reason ?? "")
                    };
                    try
                    {
                        DataSet ds = sqlHelper.GetDataSet(SqlQuery, parms, CommandType.Text);
                        // Same interpretation as DeleteSaleLead: 1 means committed, 0 or no result
                        // set means failure, and an exception's message becomes the result.
                        result = ds.Tables.Count > 0 ? Convert.ToInt32(ds.Tables[0].Rows[0][0]) > 0 ? "OK" : "操作失败" : "操作失败";
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                    }
                }
                else
                {
                    return IsBan;
                }
            }
            else
            {
                return "参数异常";
            }
            return result;
        }

        /// <summary>
        /// Assigns leads to FUserID on behalf of ActionUser. Permission is checked for ActionUser,
        /// while the pool quota is checked against the receiving FUserID.
        /// </summary>
        public string DistributionSaleLead(string LeadID, int FUserID, int ActionUser)
        {
            if (!TestIsInt(LeadID))
            {
                return "参数异常";
            }
            // Permission is checked only after the LeadID format test, so bad input returns "参数异常"
            // without querying.
            string IsBan = IsBanAndPower("crm_SaleLead", "crm_SaleLeadTeam", ActionUser, LeadID);
            if (IsBan == "OK")
            {
                // Same quota rule as ReceiveSaleLead (FMax 0 means unlimited), then the
                // five-second TimeLack rule; there is no already-owned check, so leads with an
                // owner are reassigned. On success, the receiver's team rows for these leads are
                // removed before they become owner, so the receiver is not listed as both owner
                // and team member. ActionUser is recorded as the modifier.
                string SqlQuery = @"
                declare  @IsNotManageUser int,@TimeLack int,@ExceedNumber int;--1.进行操作的用户是不是管理员 2,用于获得已有负责人的线索，避免数据覆盖 3,超过个数 以下别名FCustQty:该线索池的限制人数量 , ReceiptNumber: 领取人在该线索池的已领取数量 , LeadNumber: 当次领取的所有线索在同一线索池的线索数量
                if object_id('tempdb..#table') is not null Begin 
                drop table #table 
                End 
                    select distinct t1.FModifierDate,FToSeaID,t1.FID,t1.FName,t1.FToUser,t2.FName FToSeaName,(select nullif(FMax,0) from crm_SaleLeadSea where FID=t1.FToSeaID) FLeadQty,(select COUNT(1) from crm_SaleLead where FToSeaID=t1.FToSeaID and FToUser=@FUserID) ReceiptNumber,
                    (select COUNT(1) from crm_SaleLead where FToSeaID=t1.FToSeaID and FID in(" + LeadID + @") ) LeadNumber,(select COUNT(1) from crm_SaleLeadSeaManageUser where FID=t1.FToSeaID and FUserID=@ActionUser) IsNotManageUser into #table from 
                    crm_SaleLead t1 left join crm_SaleLeadSea t2 on t2.FID = t1.FToSeaID where t1.FID in(" + LeadID + @")

                    select @ExceedNumber = COUNT(1) from #table where LeadNumber+ReceiptNumber>FLeadQty   
	                select @TimeLack=COUNT(1) from #table where DATEADD(SECOND,5,FModifierDate)>GETDATE()

                    if @ExceedNumber > 0
                        select distinct 'ExceedNumber' ErrorType,FToSeaName from #table where LeadNumber+ReceiptNumber>FLeadQty --数量超出
	                else if @TimeLack>0 
		                select distinct 'TimeLack' ErrorType from #table  --时间不足
	                else 

                    begin
                        if((select COUNT(1) from crm_SaleLeadTeam where FID in(" + LeadID + @") and FUserID=@FUserID)>0)  
	                        delete from crm_SaleLeadTeam where FID in(" + LeadID + @") and FUserID=@FUserID  
                        update crm_SaleLead set FGetStatus=1,FGetTime=getdate(),FToUser=@FUserID,FModifierDate=GETDATE(),FModifierID=@ActionUser where FID in(" + LeadID + @")  
                        select COUNT(1) num from crm_SaleLead where FID in(" + LeadID + @")   
                    end
                drop table #table ";
                SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@FUserID",FUserID),
                    new SqlParameter("@ActionUser",ActionUser)
                };
                // Variable-assigning selects return no result set, so table 0 holds the outcome.
                // Its first cell is either a count or an ErrorType text such as 'ExceedNumber' or
                // 'TimeLack'.
                var SqlResult= sqlHelper.GetDataSet(SqlQuery, parms, CommandType.Text).Tables[0].Rows[0][0].ToString();
                string result = "";
                try
                {
                    // A numeric count above 0 means success; an ErrorType text makes
                    // Convert.ToInt32 throw, and the catch returns that text itself as the result.
                    result = Convert.ToInt32(SqlResult) > 0 ? "OK" : "操作失败";
                }
                catch (Exception)
                {
                    result = SqlResult;
                }
                return result;
            }
            else
            {
                return IsBan;
            }
        }

        /// <summary>
        /// Moves leads into the pool TransferSaleSea, checking ActionUser's permission, the
        /// five-second TimeLack rule and the target pool's quota for each lead's current owner.
        /// </summary>
        public string TransferSaleLead(string LeadID, int ActionUser, int TransferSaleSea)
        {
            if (!TestIsInt(LeadID))
            {
                return "参数异常";
            }
            string IsBan = IsBanAndPower("crm_SaleLead", "crm_SaleLeadTeam", ActionUser, LeadID);
            if (IsBan == "OK")
            {
                // TimeLack is checked before quota here. ReceiveCount counts the leads the same
                // owner already holds in the target pool, and each lead is tested as
                // ReceiveCount+1 against that pool's FMax. With FMax 5 and an owner already
                // holding 5 there, 6 > 5 reports ExceedNumber with the lead's current pool name.
                // An unowned lead matches no rows, so its ReceiveCount is 0.
                string SqlQuery = @"
                declare  @TimeLack int;
                if object_id('tempdb..#table') is not null Begin 
                drop table #table 
                End 
	                select t1.FModifierDate,(select FName from crm_SaleLeadSea where FID=t1.FToSeaID) FToSeaName,(select nullif(FMax,0) from crm_SaleLeadSea where FID=@TransferSaleSea) FLeadQty,(select COUNT(1) from crm_SaleLead where FToUser=t1.FToUser and FToSeaID=@TransferSaleSea) ReceiveCount into #table from crm_SaleLead t1 where FID in(" + LeadID + @")  
	
	                select @TimeLack=COUNT(1) from #table where DATEADD(SECOND,5,FModifierDate)>GETDATE()

                    if @TimeLack>0 
		                select distinct 'TimeLack' ErrorType from #table  --时间不足 
	                else if((select COUNT(1) from #table where ReceiveCount+1>FLeadQty)>0)   
                        select distinct 'ExceedNumber' ErrorType,FToSeaName from #table where ReceiveCount+1>FLeadQty  
                    else
	                begin  
		                update crm_SaleLead set FToSeaID=@TransferSaleSea,FModifierDate=GETDATE(),FModifierID=@ActionUser where FID in(" + LeadID + @")  
		                select COUNT(1) num from crm_SaleLead where FID in(" + LeadID + @") 
	                end 
                drop table #table ";
                SqlParameter[] parms = new SqlParameter[]{
                    new SqlParameter("@ActionUser",ActionUser),
                    new SqlParameter("@TransferSaleSea",TransferSaleSea)
                };
                // Result handling matches DistributionSaleLead: a positive count gives "OK" and an
                // ErrorType text is returned as it stands.
                var SqlResult = sqlHelper.GetDataSet(SqlQuery, parms, CommandType.Text).Tables[0].Rows[0][0].ToString();
                string result = "";
                try
                {
                    result = Convert.ToInt32(SqlResult) > 0 ? "OK" : "操作失败";
                }
                catch (Exception)
                {
                    result = SqlResult;
                }
                return result;
            }
            else
            {
                return IsBan;
            }
        }
    }
}
