/*
 * Creates, edits, deletes, lists and moves sales leads and their lead seas (pools) in SQL Server
 * through the class's shared sqlHelper. Most methods wrap their outcome in an ApiResult serialized
 * by JsonHelper: Code "ok" carries a result, and "showMessage" carries text for the user.
 * DeleteSaleLead instead returns plain strings. Where LeadID is spliced into an IN list, it is
 * first checked with TestIsInt or IsNumberList. Permission helpers and QuerySeaMemberAndCount run
 * before any write. Several batches keep their state in T-SQL variables or a temp table and end
 * with a SELECT whose first cell becomes the returned result.
 */
using DorveLio.Help;
using DorveLio.Module;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
namespace DorveLio.BLL
{
    public partial class BLL_CRMApiServer
    {
        /// <summary>
        /// Inserts a lead when _action is "新增" and updates lead LeadID when it is "修改" and the user
        /// has permission; any other action returns "参数异常". Data is a JSON object whose F-prefixed
        /// keys feed the SQL parameters.
        /// </summary>
        public string OperationOneSaleLead(string _action, string LeadID, int FUserID, string Data,string FormPage)
        {
            #region 修改参数的获取
            // This runs outside the try block, so null or malformed Data throws to the caller.
            // Data that parses to a JSON array or a bare value fails the JObject cast the same
            // way.
            var model = (JObject)JsonConvert.DeserializeObject(Data);
            #endregion


            #region sql语句
            string sql;
            if (_action == "新增")
            {
                // Outside the "salelead" page the lead is stored unowned, with FGetStatus 0. On
                // that page, @UserID fills both FToUser and FBillerID, and FGetTime with
                // FGetStatus 1 marks the lead as already claimed by its creator.
                if (FormPage!= "salelead")
                {
                    sql = @"
insert into crm_SaleLead(FDeptID,FCompanyID,FNumber,FName,FSex,FCompanyName,FDeptName,FPost,FEquipment,FUseBrand,FUseModel,FToSeaID,FForm,FNote,FMobilePhone,FPhone,FEmail,FAddress,FPostalCode,FWebSite,FBillerID,FBillerDate,FGetStatus) values
(@FDeptID,@FCompanyID,@Number,@Name,@Sex,@CompanyName,@DeptName,@Post,@Equipment,@UseBrand,@UseModel,@Sea,@Form,@Note,@Mobile,@Phone,@Email,@Address,@Postal,@Url,@UserID,@Time,0)";
                        }
                else
                {
                    sql = @"
insert into crm_SaleLead(FDeptID,FCompanyID,FNumber,FName,FSex,FCompanyName,FDeptName,FPost,FEquipment,FUseBrand,FUseModel,FToSeaID,FForm,FNote,FMobilePhone,FPhone,FEmail,FAddress,FPostalCode,FWebSite,FToUser,FBillerID,FBillerDate,FGetTime,FGetStatus) values
(@FDeptID,@FCompanyID,@Number,@Name,@Sex,@CompanyName,@DeptName,@Post,@Equipment,@UseBrand,@UseModel,@Sea,@Form,@Note,@Mobile,@Phone,@Email,@Address,@Postal,@Url,@UserID,@UserID,@Time,@FGetTime,1)";

                    }





            }
            //部分情况为导入修改
            else if (_action == "修改")
            {
                // LeadID.ToString() throws on a null LeadID before the try block, so an edit needs
                // a lead ID.
                DataSet Jurisdiction_DS = QueryActionJurisdiction(LeadID.ToString(), FUserID, "销售线索");



                // Editing is allowed if the first cell of any of the first three tables reads
                // "true". The DataSet must therefore hold at least three tables, each with a row,
                // or indexing throws.
                if (Jurisdiction_DS.Tables[0].Rows[0][0].ToString() == "true" || Jurisdiction_DS.Tables[1].Rows[0][0].ToString() == "true" || Jurisdiction_DS.Tables[2].Rows[0][0].ToString() == "true")
                {
                    // The update rewrites every editable column but leaves FBillerID, FBillerDate,
                    // FToUser and FGetStatus as they were. Only the modifier fields record who
                    // changed the lead.
                    sql = "update crm_SaleLead set FDeptID=@FDeptID,FCompanyID=@FCompanyID,FNumber=@Number,FName=@Name,FSex=@Sex,FCompanyName=@CompanyName,FDeptName=@DeptName,FPost=@Post,FEquipment=@Equipment,FUseBrand=@UseBrand,\r\nFUseModel=@UseModel,FToSeaID=@Sea,FForm=@Form,FNote=@Note,FMobilePhone=@Mobile,FPhone=@Phone,FEmail=@Email,FAddress=@Address,FPostalCode=@Postal,FWebSite=@Url,FModifierID=@UserID,FModifierDate=@Time   \r\nwhere FID=@LeadID " + Environment.NewLine;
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
            #endregion
            try
            {
                // Each field goes through the same rule: a missing key, or a value whose string
                // form is empty, becomes DBNull; anything else is sent as its string form. For
                // example {"FName":"","FSex":1} gives @Name NULL and @Sex "1". The same array
                // serves both statements, and each statement uses only the names it references.
                var param = new SqlParameter[] {

                new SqlParameter("@FDeptID",((model["FDeptID"]!=null) ?((((model["FDeptID"]).ToString()=="")? (object)DBNull.Value: ((model["FDeptID"]).ToString())) ): DBNull.Value)),

                new SqlParameter("@FCompanyID",((model["FCompanyID"]!=null) ?((((model["FCompanyID"]).ToString()=="")? (object)DBNull.Value: ((model["FCompanyID"]).ToString())) ): DBNull.Value)),
                new SqlParameter("@Number",((model["FNumber"]!=null) ?((((model["FNumber"]).ToString()=="")? (object)DBNull.Value: ((model["FNumber"]).ToString())) ): DBNull.Value)),
                  new SqlParameter("@Name",((model["FName"]!=null) ?((((model["FName"]).ToString()=="")? (object)DBNull.Value: ((model["FName"]).ToString())) ): DBNull.Value)),
                    new SqlParameter("@Sex",((model["FSex"]!=null) ?((((model["FSex"]).ToString()=="")? (object)DBNull.Value: ((model["FSex"]).ToString())) ): DBNull.Value)),
                      new SqlParameter("@CompanyName",((model["FCompanyName"]!=null) ?((((model["FCompanyName"]).ToString()=="")? (object)DBNull.Value: ((model["FCompanyName"]).ToString())) ): DBNull.Value)),
                        new SqlParameter("@DeptName",((model["FDeptName"]!=null) ?((((model["FDeptName"]).ToString()=="")? (object)DBNull.Value: ((model["FDeptName"]).ToString())) ): DBNull.Value)),
                          new SqlParameter("@Post",((model["FPost"]!=null) ?((((model["FPost"]).ToString()=="")? (object)DBNull.Value: ((model["FPost"]).ToString())) ): DBNull.Value)),
                            new SqlParameter("@Equipment",((model["FEquipment"]!=null) ?((((model["FEquipment"]).ToString()=="")? (object)DBNull.Value: ((model["FEquipment"]).ToString())) ): DBNull.Value)),
                              new SqlParameter("@UseBrand",((model["FUseBrand"]!=null) ?((((model["FUseBrand"]).ToString()=="")? (object)DBNull.Value: ((model["FUseBrand"]).ToString())) ): DBNull.Value)),
                                new SqlParameter("@UseModel",((model["FUseModel"]!=null) ?((((model["FUseModel"]).ToString()=="")? (object)DBNull.Value: ((model["FUseModel"]).ToString())) ): DBNull.Value)),
                                  new SqlParameter("@Sea",((model["FToSeaID"]!=null) ?((((model["FToSeaID"]).ToString()=="")? (object)DBNull.Value: ((model["FToSeaID"]).ToString())) ): DBNull.Value)),
                                    new SqlParameter("@Form",((model["FForm"]!=null) ?((((model["FForm"]).ToString()=="")? (object)DBNull.Value: ((model["FForm"]).ToString())) ): DBNull.Value)),
                                      new SqlParameter("@Note",((model["FNote"]!=null) ?((((model["FNote"]).ToString()=="")? (object)DBNull.Value: ((model["FNote"]).ToString())) ): DBNull.Value)),
                                        new SqlParameter("@Mobile",((model["FMobilePhone"]!=null) ?((((model["FMobilePhone"]).ToString()=="")? (object)DBNull.Value: ((model["FMobilePhone"]).ToString())) ): DBNull.Value)),
                                          new SqlParameter("@Phone",((model["FPhone"]!=null) ?((((model["FPhone"]).ToString()=="")? (object)DBNull.Value: ((model["FPhone"]).ToString())) ): DBNull.Value)),
                                            new SqlParameter("@Email",((model["FEmail"]!=null) ?((((model["FEmail"]).ToString()=="")? (object)DBNull.Value: ((model["FEmail"]).ToString())) ): DBNull.Value)),
                                              new SqlParameter("@Address",((model["FAddress"]!=null) ?((((model["FAddress"]).ToString()=="")? (object)DBNull.Value: ((model["FAddress"]).ToString())) ): DBNull.Value)),
                                                new SqlParameter("@Postal",((model["FPostalCode"]!=null) ?((((model["FPostalCode"]).ToString()=="")? (object)DBNull.Value: ((model["FPostalCode"]).ToString())) ): DBNull.Value)),
                                                  new SqlParameter("@Url",((model["FWebSite"]!=null) ?((((model["FWebSite"]).ToString()=="")? (object)DBNull.Value: ((model["FWebSite"]).ToString())) ): DBNull.Value)), 
                                                    new SqlParameter("@UserID",FUserID), 
                                                    new SqlParameter("@Time",DateTime.Now), 
                                                    new SqlParameter("@LeadID",LeadID),
                                                    new SqlParameter("@FGetTime",DateTime.Now)
                                                    };
                // An affected-row count above zero gives "操作成功". An update whose FID matches no
                // row gives "操作失败".
                return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.ExecuteNonQuery(sql, param, CommandType.Text) > 0 ? "操作成功" : "操作失败" });
            }
            catch (Exception e)
            {
                // Database errors raised inside the try come back as showMessage carrying the
                // exception text.
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = e.Message });

            }
        }

        //删除客户线索
        public string DeleteSaleLead(string LeadID, int FUser)
        {
            // TestIsInt must pass before LeadID is concatenated into the IN lists below; otherwise
            // "参数异常" is returned.
            if (TestIsInt(LeadID))
            {

                DataSet Jurisdiction_DS = QueryActionJurisdiction(LeadID, FUser, "销售线索");
                // Unlike editing, deletion accepts only tables 0 and 2, so the permission that
                // table 1 grants is not enough to delete.
                if (Jurisdiction_DS.Tables[0].Rows[0][0].ToString() == "true" || Jurisdiction_DS.Tables[2].Rows[0][0].ToString() == "true")
                {
                    // One batch removes the lead rows and their team rows. The affected count
                    // covers both DELETE statements.
                    string sql = "delete from crm_SaleLead where FID in("+ LeadID + ") " + Environment.NewLine + "  delete from crm_SaleLeadTeam where FID in(" + LeadID + ") ";


                    if (sqlHelper.ExecuteNonQuery(sql, CommandType.Text) < 1)
                        return "操作失败";
                    else
                        return "OK";
                }
                else
                {
                    return "您无相关权限";

                }
            }

            else {
                return "参数异常";
            }
        }

        //查询线索海列表
        public string QuerySaleLeadSeaList(string Search)
        {
            #region 查询条件
            // A blank or null Search keeps "1=1", so every sea is listed. Otherwise the term is
            // matched against name, number and both date columns.
            string Where = " 1=1 ";
            if (Search != null && Search.Trim() != "")
            {
                Where = " (t1.FName like @Search or t1.FNumber like @Search or t1.FBillerDate like @Search or t1.FModifierDate like @Search )";
            }

            #endregion

            #region sql 
            // ReceiveCount is the number of leads in each sea with no owner (FToUser NULL or 0).
            // Seas without such leads get 0 through ISNULL. For example, a sea with 5 leads of
            // which 2 are owned shows 3.
            string sql = @"
select distinct t1.FID,t1.FName,ISNULL(t2.ReceiveCount,0) ReceiveCount
from crm_SaleLeadSea t1 left join (select FToSeaID,count(1) ReceiveCount from crm_SaleLead group by FToSeaID,FToUser having FToUser is null or FToUser=0) t2 on t1.FID=t2.FToSeaID 
where " + Where + "  order by t1.FID desc ";
            #endregion

            #region 参数
            // @Search is always supplied, even when the filter does not use it. A null Search
            // becomes "%%".
            var parm = new SqlParameter[]{
                new SqlParameter("@Search","%"+Search+"%"),
            };
            #endregion



            return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.GetDataSet(sql, parm, CommandType.Text) });
        }

        //查询线索海下的线索列表
        public string QuerySaleLeadSeaLeadList(int Sea, string Search, int FUserID,int Page)
        {
            #region
            // The search term is matched against the number, name, company, department, post,
            // address, phone, mobile, email and website columns.
            string where= " 1=1 ";
            if (Search != null && Search.Trim() != "")
            {
                where = " (t1.FNumber like @Search or t1.FName like @Search or t1.FCompanyName like @Search or t1.FDeptName like @Search or t1.FPost like @Search or t1.FAddress like @Search or t1.FPhone like @Search \r\nor t1.FMobilePhone like @Search or t1.FEmail like @Search or t1.FWebSite like @Search)  ";

            }
            // Sea -1 means all seas. The SQL below also tests @Sea=-1, so the appended filter only
            // repeats that condition.
            if (Sea != -1)
            {
                where += " and FToSeaID=@Sea ";
            }
            where = where ?? "";

            #endregion

            // Returns two tables. The first lists matching leads newest first, with a placeholder
            // where FReturn is NULL. The second gives how many leads FUserID already owns in the
            // sea, plus the sea's FMax, both defaulting to 0. When Sea is -1, the second table
            // normally has no rows.
            string sql = @"
select t1.FID,t1.FNumber,t1.FName,FToUser,FCompanyName,FBillerDate,ISNULL(FReturn,'暂无') FReturn from crm_SaleLead t1 
where  (@Sea=-1 or FToSeaID=@Sea) and " + where+ " order by t1.FID desc " + Environment.NewLine;
//不支持半角括号单独成行



            sql += @"
select ISNULL(t2.[count],0) [count],ISNULL(t1.FMax,0) FMax from crm_SaleLeadSea t1 left join (select COUNT(1) [count],FToSeaID from crm_SaleLead group by FToSeaID,FToUser having FToUser=@FUserID) t2 on t1.FID=t2.FToSeaID where t1.FID=@Sea  ";


            var parm = new SqlParameter[]{
                new SqlParameter("@Sea",Sea),
                new SqlParameter("@Search","%"+Search+"%"),
                new SqlParameter("@FUserID",FUserID)
            };


            // Result is the whole DataSet, so callers read both tables from it.
            return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.GetDataSet(sql, parm, CommandType.Text) });




        }

        //领取线索
        public string ReceiveSaleLead(string LeadID, int FUserID)
        {
            // LeadID must be a single integer; a failed TestIsInt falls through to "参数异常" at the
            // end.
            if (TestIsInt(LeadID))
            {





                // Checks run in order and the first hit wins. If an owner matching a t_User row
                // exists, the claim is blocked. If the sea exists and the user is not a member, it
                // is blocked. If the sea exists, FMax is non-zero and ReceiveCount-FMax >= 0, the
                // limit blocks it. Otherwise the lead is claimed and the ownership is re-read to
                // report success. For example, 5 owned leads with FMax 5 gives 0, which is
                // blocked. A lead with no sea maps to 0, so the membership and limit checks are
                // skipped.
                string sql = @"
begin tran 
    declare @ExceedNumber int,@ToUserExistence int,@IsHaveSea int,@IsSeaNumber int,@FToSeaID int,@ReceiveCount int,@FMax int;          --1、超出个数 2、负责人是否存在 3、线索是否有所属线索池 4、用户是否线索池成员  5、线索所属线索海id

    select @FToSeaID=ISNULL(FToSeaID,0) from crm_SaleLead where FID=@Sale                                                      --查询该线索所属线索池id

    select @ReceiveCount=COUNT(1) from crm_SaleLead where FToSeaID=@FToSeaID and FToUser=@FUserID                                --查询该用户在当前线索池下的已领取数量
    select @FMax=FMax from crm_SaleLeadSea where FID=@FToSeaID                                                               --查询线索池保有数量
    set @ExceedNumber=(@ReceiveCount-@FMax)

    select @ToUserExistence=count(1) from t_User t1 left join crm_SaleLead t2 on t1.FID=t2.FToUser where t2.FID=@Sale    --查询该线索所属人是否存在
    select @IsHaveSea=count(1) from crm_SaleLeadSea where FID=@FToSeaID                                                      --查询该线索所属公海池是否存在 
    select @IsSeaNumber=count(1) from crm_SaleLeadSeaLeaguerUser where FID=@FToSeaID and FUserID=@FUserID                    --查询领取人是否属于该公海池成员

    if @ToUserExistence>0 --已存在所属人
    	select '该线索已有所属人，请刷新重试' Result 
    else if (@IsHaveSea>0 and @IsSeaNumber<1)
    	select '您不是该线索所属线索池成员，无法领取' Result 
    else if (@IsHaveSea>0 and @ExceedNumber>=0 and @FMax!=0)
    	select '您已达该线索所属线索领取规则上限' Result 
    else
	begin  
    	update crm_SaleLead set FGetStatus=1,FToUser=@FUserID,FModifierDate=GETDATE(),FModifierID=@FUserID,FGetTime=GETDATE() where FID=@Sale  
        if((select COUNT(1) from crm_SaleLead where FID=@Sale and FToUser=@FUserID)>0)
            select '领取成功' Result 
        else
            select '领取失败' Result 
    end 
if @@ERROR!=0  
	rollback tran 
else   
	commit tran ";

                // @Sale carries the lead ID as a string; SQL Server converts it when comparing
                // with FID.
                var parm = new SqlParameter[]{
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@Sale",LeadID)
            };

                try
                {
                    // The message comes back as the Result column of the first table inside the
                    // serialized DataSet.
                    return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.GetDataSet(sql, parm, CommandType.Text) });
                }
                catch (Exception a)
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = a.Message });
                }

            }
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });


        }

        //退回线索
        public string ReturnSaleLead(string LeadID, int FUserID,string Reason)
        {
            // Accepts lists such as "12, 15". This check precedes the concatenation of LeadID into
            // the IN lists below.
            if (!IsNumberList(LeadID))
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }

            // A non-"ok" permission result is passed straight back to the caller.
            ApiResult P_Back = QueryUserActionJurisdictionService(LeadID, FUserID, "crm_SaleLead");
            if (P_Back.Code != "ok")
            {
                return JsonHelper.ToJson(P_Back);
            }

            // Only leads currently owned by FUserID are released and stamped with the reason. Team
            // rows are deleted for every listed lead. The affected count sums both statements, so
            // deleted team rows alone still yield "操作成功".
            string sql = @"
update crm_SaleLead set FReturn=@Reason,FToUser=null,FGetStatus=0,FModifierDate=GETDATE(),FModifierID=@FUserID,FGetTime=GETDATE() where FID in(" + LeadID + ") and FToUser=@FUserID \r\ndelete from crm_SaleLeadTeam where FID in(" + LeadID + ")  "; //销售线索

            // An empty Reason is stored as NULL rather than an empty string.
            var param = new SqlParameter[]{
                new SqlParameter("@Reason",(Reason=="") ? (object)DBNull.Value:Reason),
                new SqlParameter("@FUserID", FUserID)
            };


            try
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.ExecuteNonQuery(sql, param, CommandType.Text) > 0 ? "操作成功" : "操作失败" });
            }
            catch (Exception e)
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = e.Message });

            }



        }
  
        //分配线索
        public string DistributionSaleLead(string LeadID, string FUserID,int ActionUser)
        {
            // FUserID here is the user receiving the leads, and ActionUser is the one performing
            // the assignment.
            if (!IsNumberList(LeadID))
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }

            ApiResult P_Back = QueryUserActionJurisdictionService(LeadID, ActionUser, "crm_SaleLead");
            if (P_Back.Code != "ok")
            {
                return JsonHelper.ToJson(P_Back);
            }


            // QuerySeaMemberAndCount returns null when the target passes; any other value is
            // returned to the caller unchanged, without JSON wrapping.
            string SeaCheckMessage = QuerySeaMemberAndCount("crm_SaleLead", LeadID, FUserID);
            if (SeaCheckMessage != null)
            {
                return SeaCheckMessage;
            }
            // A #table row is built per lead. FMax becomes NULL when the sea limit is 0, so the
            // limit test is unknown and never fires. The limit fails when listed leads in that sea
            // plus leads the target already owns there exceed FMax: for example LeadNumber 3 plus
            // ReceiptNumber 8 exceeds FMax 10. Next, any lead modified within the last 5 seconds
            // blocks the batch. Otherwise the target is removed from those leads' teams and all
            // listed leads are assigned to the target.
            string sql = @"
declare  @IsNotManageUser int,@TimeLack int,@ExceedNumber int;--1.进行操作的用户是不是管理员 2,用于获得已有负责人的线索，避免数据覆盖 3,超过个数 以下别名FMax:该线索池的限制人数量 , ReceiptNumber: 领取人在该线索池的已领取数量 , LeadNumber: 当次领取的所有线索在同一线索池的线索数量
if object_id('tempdb..#table') is not null Begin 
drop table #table 
End 
    select distinct t1.FModifierDate,FToSeaID,t1.FID,t1.FName,t1.FToUser,t2.FName FToSeaName,(select nullif(FMax,0) from crm_SaleLeadSea where FID=t1.FToSeaID) FMax,(select COUNT(1) from crm_SaleLead where FToSeaID=t1.FToSeaID and FToUser=@FUserID) ReceiptNumber,
    (select COUNT(1) from crm_SaleLead where FToSeaID=t1.FToSeaID and FID in(" + LeadID + ") ) LeadNumber,(select COUNT(1) from crm_SaleLeadSeaManageUser where FID=t1.FToSeaID and FUserID=@ActionUser) IsNotManageUser into #table from \r\n    crm_SaleLead t1 left join crm_SaleLeadSea t2 on t2.FID = t1.FToSeaID where t1.FID in(" + LeadID + ")\r\n\r\n    select @ExceedNumber = COUNT(1) from #table where LeadNumber+ReceiptNumber>FMax   \r\n	select @TimeLack=COUNT(1) from #table where DATEADD(SECOND,5,FModifierDate)>GETDATE()\r\n\r\n    if @ExceedNumber > 0\r\n        select distinct 'ExceedNumber' ErrorType,FToSeaName from #table where LeadNumber+ReceiptNumber>FMax --数量超出\r\n	else if @TimeLack>0 \r\n		select distinct 'TimeLack' ErrorType from #table  --时间不足\r\n	else \r\n\r\n    begin\r\n        if((select COUNT(1) from crm_SaleLeadTeam where FID in(" + LeadID + ") and FUserID=@FUserID)>0)  \r\n	        delete from crm_SaleLeadTeam where FID in(" + LeadID + ") and FUserID=@FUserID  \r\n        update crm_SaleLead set FGetStatus=1,FToUser=@FUserID,FModifierDate=GETDATE(),FModifierID=@ActionUser,FGetTime=GETDATE() where FID in(" + LeadID + ")  \r\n        select COUNT(1) num from crm_SaleLead where FID in(" + LeadID + ")   \r\n    end\r\ndrop table #table \r\n";
            var param = new SqlParameter[]{
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@ActionUser",ActionUser),
                
            };


            // The first cell holds "ExceedNumber", "TimeLack" or the assigned lead count. This
            // read runs outside the try, so a batch returning no rows throws to the caller.
            string resut = sqlHelper.GetDataSet(sql, param, CommandType.Text).Tables[0].Rows[0][0].ToString();
            try
            {
                // Convert.ToInt32 throws on the error words, and the catch turns them into a
                // showMessage. For example, "TimeLack" is returned as the message text.
                return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = (Convert.ToInt32(resut) > 0 ? "操作成功" : "操作失败") });
            }
            catch (Exception)
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = resut });




            }
        }
        
        //移动线索海
        public string TransferSaleLead(string LeadID, string ActionUser,string TransferSaleSea, string FToUserID)
        {
            if (!IsNumberList(LeadID))
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }

            // Convert.ToInt32 throws on a non-numeric ActionUser, outside any try.
            ApiResult P_Back = QueryUserActionJurisdictionService(LeadID, Convert.ToInt32(ActionUser), "crm_SaleLead");
            if (P_Back.Code != "ok")
            {
                return JsonHelper.ToJson(P_Back);
            }


            // The sea-member and count check runs against FToUserID, even though the update below
            // changes only the sea.
            string SeaCheckMessage = QuerySeaMemberAndCount("crm_SaleLead", LeadID, FToUserID);
            if (SeaCheckMessage != null)
            {
                return SeaCheckMessage;
            }
            string SeaID = "select FToSeaID from crm_SaleLead where FID in(" + LeadID + ") ";
            string seaid_str = string.Empty;
            // Collects each listed lead's current sea, e.g. "3,3,5,". A lead with NULL FToSeaID
            // contributes only a comma.
            foreach (DataRow item in sqlHelper.ExecuteQuery(SeaID, CommandType.Text).Rows)
            {


                seaid_str += item["FToSeaID"] + ",";

            }
            // The trailing comma is cut off before the list goes to the check for the source seas.
            // If no lead row matches, seaid_str is empty and Substring throws.
            DataSet resurlt = QueryActionJurisdiction(seaid_str.Substring(0, seaid_str.Length - 1), Convert.ToInt32(ActionUser), "销售线索池");
            if (resurlt.Tables[0].Rows[0][0].ToString() == "true" || resurlt.Tables[1].Rows[0][0].ToString() == "true" || resurlt.Tables[2].Rows[0][0].ToString() == "true")
            {
                // Moves the listed leads to TransferSaleSea without touching their owner. It then
                // returns the count of listed leads that exist.
                string sql = @"
begin tran
		update crm_SaleLead set FToSeaID=@TransferSaleSea,FModifierDate=GETDATE(),FModifierID=@ActionUser where FID in(" + LeadID + @")  
		select COUNT(1) num from crm_SaleLead where FID in(" + LeadID + @") 

if @@ERROR!=0  
	rollback tran 
else   
	commit tran 
";
                var parm = new SqlParameter[]{
                new SqlParameter("@ActionUser",ActionUser),
                new SqlParameter("@TransferSaleSea",TransferSaleSea)
                 };
                // The first cell is the count. A non-numeric value is shown as a message by the
                // catch.
                string resut = sqlHelper.GetDataSet(sql, parm, CommandType.Text).Tables[0].Rows[0][0].ToString();
                try
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = (Convert.ToInt32(resut) > 0 ? "操作成功" : "操作失败") });
                }
                catch (Exception)
                {
                    return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = resut });

                }




            }
            else
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "您无相关权限" });
            }
        }
        
        //线索详情更换负责人
        public string ReplacSaleLeadToUser(string LeadID, int ActionUser, string FToUserID, string IsSaveTeam, bool JudgeJurisdiction)
        {
            #region 
            // LeadID here is a single ID bound as @LeadID rather than spliced into SQL.
            ApiResult P_Back = QueryUserActionJurisdictionService(LeadID, ActionUser, "crm_SaleLead");
            if (P_Back.Code != "ok")
            {
                return JsonHelper.ToJson(P_Back);
            }


            string SeaCheckMessage = QuerySeaMemberAndCount("crm_SaleLead", LeadID, FToUserID);
            if (SeaCheckMessage != null)
            {
                return SeaCheckMessage;
            }



            #endregion

            // IsSaveTeam is reused to hold SQL text. With "true" it becomes a fragment that adds
            // ActionUser to the lead's team with FPower 0 unless already present; otherwise it is
            // empty.
            if (IsSaveTeam == "true")
            {
                IsSaveTeam = "   \r\nif((select COUNT(1) from crm_SaleLeadTeam where FID=@LeadID and FUserID=@ActionUser )<1)    \r\n    insert into crm_SaleLeadTeam(FID,FUserID,FPower) values(@LeadID,@ActionUser,0)  " + Environment.NewLine;
            }
            else
            {
                IsSaveTeam = "";
            }
            // The new owner is first dropped from the team so they are not both owner and member.
            // The owner changes only if ActionUser currently owns the lead. The final count is 1
            // when the lead ends up with FToUserID and 0 otherwise.
            string sql = @"
begin tran 
    delete from crm_SaleLeadTeam where FID=@LeadID and FUserID=@FUserID 
    update crm_SaleLead set FToUser=@FUserID,FModifierDate = GETDATE(),FModifierID=@ActionUser,FGetTime=GETDATE() where FID=@LeadID and FToUser=@ActionUser    
    " + IsSaveTeam + @"   
     
    select COUNT(1) num from crm_SaleLead where FID=@LeadID and FToUser=@FUserID   
if @@ERROR!=0  
	rollback tran 
else   
	commit tran 
";

            var param = new SqlParameter[]{
                new SqlParameter("@FUserID",FToUserID),
                new SqlParameter("@ActionUser",ActionUser),
                new SqlParameter("@LeadID",LeadID),
                
                    };


            // Read outside the try, so a missing table or row throws. A numeric count becomes
            // "操作成功" or "操作失败" below.
            string resut = sqlHelper.GetDataSet(sql, param, CommandType.Text).Tables[0].Rows[0][0].ToString();
            try
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = (Convert.ToInt32(resut) > 0 ? "操作成功" : "操作失败") });
            }
            catch (Exception)
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = resut });

            }

        }

        //判断是否为逗号分隔的数字列表
        private static bool IsNumberList(string ids)
        {
            // Null or empty input is rejected before splitting.
            if (string.IsNullOrEmpty(ids))
                return false;
            // Each comma-separated piece must parse as an int after trimming. "1, 2" and "-3"
            // pass, while "1,,2" fails on its empty piece, and so do values beyond int range.
            foreach (string id in ids.Split(','))
            {
                int number;
                if (!int.TryParse(id.Trim(), out number))
                    return false;
            }
            return true;
        }
    }

}
