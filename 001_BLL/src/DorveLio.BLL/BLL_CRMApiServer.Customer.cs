/*
 * Creates and edits CRM customer records and moves customers between owners and shared pools
 * ("seas"). OperationOneCustomer picks an insert or update statement by customer type and runs it
 * inside a transaction. ReceiveCustomer lets a user claim a customer; ReturnCustomer lets a user
 * release their own customers. DistributionCustomer lets a user who passes a permission check on
 * the customers' pools assign them to another user. The methods share no state: each gets its own
 * permission results, runs a single SQL batch through sqlHelper, and returns an ApiResult
 * serialized to JSON, where Code "ok" means the database was reached and "showMessage" carries
 * text for the user.
 */
using DorveLio.Help;
using DorveLio.Module;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DorveLio.BLL {
    public partial class BLL_CRMApiServer {

        /// <summary>
        /// 客户新增/修改操作接口
        /// </summary>
        /// <param name="_action">操作类型</param>
        /// <param name="Data">参数</param>
        /// <param name="CustomerID">客户ID</param>
        /// <param name="FUserID">用户编码</param>
        /// <param name="FromPage">来源页面</param>
        /// <returns></returns>
        public string OperationOneCustomer(string _action, string Data, string CustomerID, int FUserID,string FromPage) {
            // Parsing happens before the try block, so malformed Data, or JSON that is not an
            // object, throws to the caller instead of returning the generic error message.
            JObject json = (JObject)JsonConvert.DeserializeObject(Data);
            // Each key holds a fresh Guid and the SQL text, so one statement can be queued even if
            // the same SQL is used again. The value holds that statement's parameters.
            Dictionary<Object[], SqlParameter[]> cmdDictionary = new Dictionary<Object[], SqlParameter[]>();

            string sqlStr = "";
            try {
                if (_action == "新增") {
                    // FType must be present and numeric for both actions. A missing key throws a
                    // NullReferenceException, which the catch below turns into the generic error.
                    switch (Convert.ToInt32(json["FType"].ToString())) {
                        case 1://代理
                            // FGetStatus is worked out in SQL rather than passed in: it is 1 only
                            // when @FToUser is non-null, which happens only when FromPage is
                            // "customer". Records created from any other page start unowned with
                            // status 0.
                            sqlStr = @" 
insert into crm_Customer(FGetStatus,FType,FDeptID,FCompanyID,FNumber,FName,FBillerID,FBillerDate,FToUser,FUsageLevel,FTrade,FForm,FNote,FMobilePhone,FPhone,FFax,FEmail,FWebsite,FAddress,FProvince,FCity,FCounty,FToSeaID,FIsDeal,FLatitude,FLongitude,FMapLocation,FAgentLevel,FMainProducts,FAgentBrand,FGetTime) 
values(case when @FToUser is null then 0 else 1 end,@FType,@FDeptID,@FCompanyID,@FNumber,@FName,@FBillerID,@FBillerDate,@FToUser,@FUsageLevel,@FTrade,@FForm,@FNote,@FMobilePhone,@FPhone,@FFax,@FEmail,@FWebsite,@FAddress,@FProvince,@FCity,@FCounty,@FToSeaID,@FIsDeal,@FLatitude,@FLongitude,@FMapLocation,@FAgentLevel,@FMainProducts,@FAgentBrand,@FGetTime)";
                            break;
                        case 2://终端
                            // Type 2 stores FIsExact, FRelationStatus, FMarketAc, FHMI, FPLC and
                            // FVFD in place of type 1's FAgentLevel, FMainProducts and
                            // FAgentBrand.
                            sqlStr = @" 
insert into crm_Customer(FGetStatus,FType,FDeptID,FCompanyID,FNumber,FName,FBillerID,FBillerDate,FToUser,FUsageLevel,FIsExact,FRelationStatus,FTrade,FMarketAc,FHMI,FPLC,FVFD,FForm,FNote,FMobilePhone,FPhone,FFax,FEmail,FWebsite,FAddress,FProvince,FCity,FCounty,FToSeaID,FIsDeal,FLatitude,FLongitude,FMapLocation,FGetTime) 
values(case when @FToUser is null then 0 else 1 end,@FType,@FDeptID,@FCompanyID,@FNumber,@FName,@FBillerID,@FBillerDate,@FToUser,@FUsageLevel,@FIsExact,@FRelationStatus,@FTrade,@FMarketAc,@FHMI,@FPLC,@FVFD,@FForm,@FNote,@FMobilePhone,@FPhone,@FFax,@FEmail,@FWebsite,@FAddress,@FProvince,@FCity,@FCounty,@FToSeaID,@FIsDeal,@FLatitude,@FLongitude,@FMapLocation,@FGetTime)";
                            break;
                        default:
                            return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "数据传输异常" });
                    }
                } else if (_action == "修改") {
                    // The permission check uses the target customer ID. Editing is allowed when
                    // the first cell of any of the three returned tables is the string "true".
                    DataSet dsResult = QueryActionJurisdiction(CustomerID, FUserID, "客户");
                    if (dsResult.Tables[0].Rows[0][0].ToString() == "true" || dsResult.Tables[1].Rows[0][0].ToString() == "true" || dsResult.Tables[2].Rows[0][0].ToString() == "true") {
                        switch (Convert.ToInt32(json["FType"].ToString())) {
                            case 1://代理
                                // Updates leave FToUser, FGetStatus, FGetTime and
                                // FBillerID/FBillerDate untouched, so an edit never changes
                                // ownership or the original creator.
                                sqlStr = @"
update crm_Customer set FType=@FType,FDeptID=@FDeptID,FCompanyID=@FCompanyID,FNumber=@FNumber,FName=@FName,FModifierID=@FModifierID,FModifierDate=@FModifierDate,FUsageLevel=@FUsageLevel,
FTrade=@FTrade,FForm=@FForm,FNote=@FNote,FMobilePhone=@FMobilePhone,FPhone=@FPhone,FFax=@FFax,FEmail=@FEmail,FWebsite=@FWebsite,FAddress=@FAddress,FProvince=@FProvince,FCity=@FCity,FCounty=@FCounty,FToSeaID=@FToSeaID,
FIsDeal=@FIsDeal,FLatitude=@FLatitude,FLongitude=@FLongitude,FMapLocation=@FMapLocation,FAgentLevel=@FAgentLevel,FMainProducts=@FMainProducts,FAgentBrand=@FAgentBrand where FID=@CustomerID";
                                break;
                            case 2://终端
                                sqlStr = @"
update crm_Customer set FType=@FType,FDeptID=@FDeptID,FCompanyID=@FCompanyID,FNumber=@FNumber,FName=@FName,FModifierID=@FModifierID,FModifierDate=@FModifierDate,FUsageLevel=@FUsageLevel,FIsExact=@FIsExact,FRelationStatus=@FRelationStatus,
FTrade=@FTrade,FMarketAc=@FMarketAc,FHMI=@FHMI,FPLC=@FPLC,FVFD=@FVFD,FForm=@FForm,FNote=@FNote,FMobilePhone=@FMobilePhone,FPhone=@FPhone,FFax=@FFax,FEmail=@FEmail,FWebsite=@FWebsite,FAddress=@FAddress,
FProvince=@FProvince,FCity=@FCity,FCounty=@FCounty,FToSeaID=@FToSeaID,FIsDeal=@FIsDeal,FLatitude=@FLatitude,FLongitude=@FLongitude,FMapLocation=@FMapLocation where FID=@CustomerID";
                                break;
                            default:
                                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "数据传输异常" });
                        }
                    } else {
                        return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "您无相关权限" });
                    }
                } else {
                    return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "数据传输异常" });
                }

                // One parameter array serves all four statements, and each statement uses only the
                // names it needs. Text fields that are missing or "" become DBNull. FIsExact,
                // FToSeaID and FIsDeal are nulled only when the key is missing; an empty string
                // there fails conversion and ends in the catch. FIsExact is read as an integer and
                // then turned into a bool, so "0" gives false and "2" gives true. FDeptID and
                // FCompanyID are required integers, and FNumber and FName are required keys.
                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@FType",Convert.ToInt32(json["FType"].ToString())),
                    new SqlParameter("@FDeptID",Convert.ToInt32(json["FDeptID"].ToString())),
                    new SqlParameter("@FCompanyID",Convert.ToInt32(json["FCompanyID"].ToString())),
                    new SqlParameter("@FNumber",json["FNumber"].ToString()),
                    new SqlParameter("@FName",json["FName"].ToString()),
                    new SqlParameter("@FBillerID",FUserID),
                    new SqlParameter("@FBillerDate",DateTime.Now),
                    new SqlParameter("@FModifierID",FUserID),
                    new SqlParameter("@FModifierDate",DateTime.Now),
                    new SqlParameter("@FToUser",FromPage=="customer"?FUserID.ToString():(object)DBNull.Value),
                    new SqlParameter("@FUsageLevel",json["FUsageLevel"]!=null&&json["FUsageLevel"].ToString()!=""?json["FUsageLevel"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FIsExact",json["FIsExact"]==null?(object)DBNull.Value:Convert.ToBoolean(Convert.ToInt32(json["FIsExact"].ToString()))),
                    new SqlParameter("@FRelationStatus",json["FRelationStatus"]!=null&&json["FRelationStatus"].ToString()!=""?json["FRelationStatus"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FTrade",json["FTrade"]!=null&&json["FTrade"].ToString()!=""?json["FTrade"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FMarketAc",json["FMarketAc"]!=null&&json["FMarketAc"].ToString()!=""?json["FMarketAc"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FHMI",json["FHMI"]!=null&&json["FHMI"].ToString()!=""?json["FHMI"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FPLC",json["FPLC"]!=null&&json["FPLC"].ToString()!=""?json["FPLC"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FVFD",json["FVFD"]!=null&&json["FVFD"].ToString()!=""?json["FVFD"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FForm",json["FForm"]!=null&&json["FForm"].ToString()!=""?json["FForm"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FAgentBrand",json["FAgentBrand"]!=null&&json["FAgentBrand"].ToString()!=""?json["FAgentBrand"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FAgentLevel",json["FAgentLevel"]!=null&&json["FAgentLevel"].ToString()!=""?json["FAgentLevel"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FMainProducts",json["FMainProducts"]!=null&&json["FMainProducts"].ToString()!=""?json["FMainProducts"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FNote",json["FNote"]!=null&&json["FNote"].ToString()!=""?json["FNote"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FMobilePhone",json["FMobilePhone"]!=null&&json["FMobilePhone"].ToString()!=""?json["FMobilePhone"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FPhone",json["FPhone"]!=null&&json["FPhone"].ToString()!=""?json["FPhone"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FFax",json["FFax"]!=null&&json["FFax"].ToString()!=""?json["FFax"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FEmail",json["FEmail"]!=null&&json["FEmail"].ToString()!=""?json["FEmail"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FWebsite",json["FWebsite"]!=null&&json["FWebsite"].ToString()!=""?json["FWebsite"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FAddress",json["FAddress"]!=null&&json["FAddress"].ToString()!=""?json["FAddress"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FProvince",json["FProvince"]!=null&&json["FProvince"].ToString()!=""?json["FProvince"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FCity",json["FCity"]!=null&&json["FCity"].ToString()!=""?json["FCity"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FCounty",json["FCounty"]!=null&&json["FCounty"].ToString()!=""?json["FCounty"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FToSeaID",json["FToSeaID"]==null?(object)DBNull.Value:Convert.ToInt32(json["FToSeaID"].ToString())),
                    new SqlParameter("@FIsDeal",json["FIsDeal"]==null?(object)DBNull.Value:Convert.ToInt32(json["FIsDeal"].ToString())),
                    new SqlParameter("@FLatitude",json["FLatitude"]!=null&&json["FLatitude"].ToString()!=""?json["FLatitude"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FLongitude",json["FLongitude"]!=null&&json["FLongitude"].ToString()!=""?json["FLongitude"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FMapLocation",json["FMapLocation"]!=null&&json["FMapLocation"].ToString()!=""?json["FMapLocation"].ToString():(object)DBNull.Value),
                    new SqlParameter("@FGetTime",FromPage=="customer"?DateTime.Now:(object)DBNull.Value),
                    new SqlParameter("@CustomerID",CustomerID),
                };
                // A single statement is queued. The outcome string from ExecuteSqlTranParas is
                // compared with "OK" to choose the message, while Code stays "ok" either way.
                cmdDictionary.Add(new object[] { Guid.NewGuid(), sqlStr }, parameters);
                return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = (sqlHelper.ExecuteSqlTranParas(cmdDictionary) == "OK" ? "操作成功" : "操作失败") });
            } catch {
                // Any exception inside the try, such as a missing required key, a bad number or a
                // database error, collapses into this one generic message.
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "发生未知错误" });
            }
        }

        /// <summary>
        /// 领取客户接口
        /// </summary>
        /// <param name="CustomerID">客户编码</param>
        /// <param name="FUserID">用户编码</param>
        /// <returns></returns>
        public string ReceiveCustomer(string CustomerID, string FUserID) {
            // CustomerID goes into the query only as a parameter. It must still pass TestIsInt
            // before any SQL runs.
            if (!TestIsInt(CustomerID)) {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }
            // Runs inside one transaction and returns a single-row Result message. @ExceedNumber
            // is the user's current claim count in the customer's pool minus the pool's FMax. With
            // FMax 5, holding 5 gives 0 and the claim is refused; holding 4 gives -1 and it is
            // allowed. FMax 0 turns the limit off. The checks run in order: an existing owner who
            // is still in t_User blocks the claim, then non-membership in the pool, then the
            // limit. A customer with no pool skips the last two checks. @@ERROR is captured
            // straight after the update, and only that value decides rollback or commit.
            string sqlStr = @"
begin tran 
    declare @ExceedNumber int,@ToUserExistence int,@IsHaveSea int,@IsSeaNumber int,@FToSeaID int,@ReceiveCount int,@FMax int,@Error int=0;          --1、超出个数 2、负责人是否存在 3、客户是否有所属公海池 4、用户是否公海池成员  5、客户所属公海id

    select @FToSeaID=ISNULL(FToSeaID,0) from crm_Customer where FID=@Customer                                                      --查询该客户所属公海池id

    select @ReceiveCount=COUNT(1) from crm_Customer where FToSeaID=@FToSeaID and FToUser=@FUserID                                  --查询该用户在当前公海池下的已领取数量
    select @FMax=FMax from crm_CustomerSea where FID=@FToSeaID                                                               --查询公海池保有数量
    set @ExceedNumber=(@ReceiveCount-@FMax)

    select @ToUserExistence=count(1) from t_User t1 left join crm_Customer t2 on t1.FID=t2.FToUser where t2.FID=@Customer  --查询该客户所属人是否存在
    select @IsHaveSea=count(1) from crm_CustomerSea where FID=@FToSeaID                                                      --查询该客户所属公海池是否存在 
    select @IsSeaNumber=count(1) from crm_CustomerSeaLeaguerUser where FID=@FToSeaID and FUserID=@FUserID                    --查询领取人是否属于该公海池成员

    if @ToUserExistence>0 --已存在所属人
    	select '该客户已有所属人，请刷新重试' Result 
    else if (@IsHaveSea>0 and @IsSeaNumber<1)
    	select '您不是该客户所属公海池成员，无法领取' Result 
    else if (@IsHaveSea>0 and @ExceedNumber>=0 and @FMax!=0)
    	select '您已达该客户所属公海领取规则上限' Result 
    else
	begin  
    	update crm_Customer set FGetStatus=1,FToUser=@FUserID,FModifierDate=GETDATE(),FModifierID=@FUserID,FGetTime=GETDATE() where FID=@Customer  
        set @Error=@@ERROR
        if((select COUNT(1) from crm_Customer where FID=@Customer and FToUser=@FUserID)>0)
            select '领取成功' Result 
        else
            select '领取失败' Result 
    end 
if @Error!=0  
	rollback tran 
else   
	commit tran 
";
            SqlParameter[] parameters = new SqlParameter[] {
                 new SqlParameter("@FUserID", FUserID),
                 new SqlParameter("@Customer", CustomerID)
            };
            try {
                // The DataSet from the batch is placed directly in Result, so the caller gets the
                // SQL message row rather than a fixed string.
                return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.GetDataSet(sqlStr, parameters, System.Data.CommandType.Text) });
            } catch (Exception ex) {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = ex.Message });
            }
        }

        /// <summary>
        /// 客户退回
        /// </summary>
        /// <param name="CustomerID">客户编码</param>
        /// <param name="FUserID">用户编码</param>
        /// <param name="Reason">退回原因</param>
        /// <returns></returns>
        public string ReturnCustomer(string CustomerID, int FUserID, string Reason) {
            if (!TestIsInt(CustomerID)) {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }
            // The ownership or permission check runs against the same ID string. Any ApiResult
            // other than "ok" is sent back unchanged as the response.
            ApiResult ar = QueryUserActionJurisdictionService(CustomerID, FUserID, "crm_Customer");
            if (ar.Code != "ok") {
                return JsonHelper.ToJson(ar);
            }
            // CustomerID is put directly into IN(...), so it depends on the TestIsInt check above.
            // The update clears only rows that this user currently owns, resets status, owner and
            // claim time, and stores an empty Reason as NULL.
            string sqlStr = @"update crm_Customer set FReturn=@Reason,FToUser=null,FGetStatus=0,FModifierDate=GETDATE(),FModifierID=@FUserID,FGetTime=null where FID in(" + CustomerID + ") and FToUser=@FUserID  " + System.Environment.NewLine;
            // Team rows for the listed customers are deleted whether or not the update above
            // matched any row.
            sqlStr += @"  delete from crm_CustomerTeam where FID in(" + CustomerID + ")  ";
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@Reason", Reason == "" ? (object)DBNull.Value : Reason),
                 new SqlParameter("@FUserID", FUserID)
            };
            try {
                // A positive affected-row count from ExecuteNonQuery is reported as success.
                // Exceptions return their own message text.
                return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = (sqlHelper.ExecuteNonQuery(sqlStr, parameters, System.Data.CommandType.Text) > 0 ? "操作成功" : "操作失败") });
            } catch (Exception ex) {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = ex.Message });
            }
        }

        /// <summary>
        /// 公海分配
        /// </summary>
        /// <param name="CustomerID">客户编码</param>
        /// <param name="FUserID">被分配人用户编码</param>
        /// <param name="ActionUser">操作人用户编码</param>
        public string DistributionCustomer(string CustomerID, int FUserID, int ActionUser) {
            if (!TestIsInt(CustomerID)) {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }
            // Gathers the pool ID of each requested customer so that permission is checked against
            // the pools rather than the customers.
            string toMaxSeaId = "select FToSeaID from crm_Customer where FID in(" + CustomerID + ") ";
            string toMaxSea = string.Empty;
            foreach (DataRow rowSea in sqlHelper.ExecuteQuery(toMaxSeaId, System.Data.CommandType.Text).Rows) {
                // A NULL FToSeaID gives an empty string, so the list can hold empty entries such
                // as "2,,3".
                toMaxSea += rowSea["FToSeaID"]?.ToString() + ",";
            }
            // An empty list means no customer row matched. The trailing comma is removed, so
            // customers in pools 2 and 2 produce "2,2".
            if (toMaxSea != string.Empty && toMaxSea != "" && toMaxSea != null) {
                toMaxSea = toMaxSea.Substring(0, toMaxSea.Length - 1);
            } else {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }
            // The acting user, not the assignee, must pass the "客户公海池" check on those pools. Any
            // "true" in the three result tables allows the assignment.
            DataSet dsResult = QueryActionJurisdiction(toMaxSea, ActionUser, "客户公海池");
            if (dsResult.Tables[0].Rows[0][0].ToString() == "true" || dsResult.Tables[1].Rows[0][0].ToString() == "true" || dsResult.Tables[2].Rows[0][0].ToString() == "true") {
                // Builds one temp-table row per requested customer. ReceiptNumber is how many
                // customers in that pool the assignee already owns, and CustomerNumber is how many
                // of the requested customers are in that pool. For example, with FMax 10, 8
                // already owned and 3 requested, 11 > 10 gives ExceedNumber and returns that
                // pool's name. nullif turns FMax 0 into NULL, so the comparison is never true and
                // such pools are unlimited. TimeLack fires when any requested customer was
                // modified within the last 5 seconds. Otherwise the assignee's team rows are
                // removed, ownership is set, and the count of matching customers is returned.
                string sqlStr = @"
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
    		update crm_Customer set FGetStatus=1,FToUser=@FUserID,FModifierDate=GETDATE(),FModifierID=@ActionUser,FGetTime=GETDATE() where FID in(" + CustomerID + @")   
            select COUNT(1) num from crm_Customer where FID in(" + CustomerID + @")  
    	end  
    drop table #table  
";
                SqlParameter[] parameters = new SqlParameter[] {
                        new SqlParameter("@FUserID", FUserID),
                        new SqlParameter("@ActionUser", ActionUser)
                    };
                // GetDataSet runs outside the try, so database errors throw to the caller. Only
                // the first cell is read: a count on success, or "ExceedNumber"/"TimeLack" when
                // the batch stops early.
                string result = sqlHelper.GetDataSet(sqlStr, parameters, System.Data.CommandType.Text).Tables[0].Rows[0][0].ToString();
                try {
                    // A numeric first cell above zero means success. A count of 0 reports failure.
                    return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = (Convert.ToInt32(result) > 0 ? "操作成功" : "操作失败") });
                } catch (Exception) {
                    // An error-code string fails Convert.ToInt32, so the code itself
                    // ("ExceedNumber" or "TimeLack") is returned as the message.
                    return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = result });
                }
            } else {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "您无相关权限" });
            }
        }
    }
}
