/*
 * Serves the CRM client API. Most methods run a parameterised SQL Server batch through sqlHelper
 * and wrap either the DataSet or a status text in an ApiResult, which JsonHelper then serialises.
 * The areas covered are the user profile upsert, user, follow and fan lists, profile counts, gated
 * SMS verification, dropdown option sets, the area hierarchy, sea pools, sale leads, and team
 * lists with permission toggles. The dropdown methods build a JSON object text by hand and return
 * that string as Result. Some methods turn exceptions into Code "showMessage"; the others let them
 * propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using DorveLio.Module;
using Newtonsoft.Json;
using DorveLio.Help;
using Newtonsoft.Json.Linq;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
namespace DorveLio.BLL
{
    public partial class BLL_CRMApiServer
    {
        /// <summary>
        /// Upserts a user profile from a JSON object whose keys carry the F-prefixed column names.
        /// A key that is missing or holds an empty string is sent as DBNull.
        /// </summary>
        public string UpdateUserInfo(string Data)
        {
            // The cast throws InvalidCastException when Data is valid JSON but not an object, for
            // example an array.
            JObject data = (JObject)JsonConvert.DeserializeObject(Data);
            // Sex is stored as an ID found by name in t_Sex, so an unknown name stores NULL.
            // FPhone is written only on insert, and the update branch leaves it alone. Both
            // branches rename t_User and end with select 1, which is the value the caller reads.
            string strSql = @"
if((select count(1) from crm_user where FID=@ID)>0)
begin
    update crm_User set FSex=(select FID from t_Sex where FName=@Sex),FHometown=@Hometown,FPosition=@Position,FBirthday=@Birthday,
    FEntryDate=@EntryDate,FMySelfInfo=@MySelfInfo,FExpertise=@Expertise,FHobby=@Hobby where FID=@ID  " + Environment.NewLine + @"  
    update t_User set FName=@Name where FID=@ID  
    select 1
end
else
begin
    insert  into crm_User(FID,FSex,FHometown,FPosition,FBirthday,FEntryDate,FPhone,FMySelfInfo,FExpertise,FHobby) values
    (@ID,(select FID from t_Sex where FName=@Sex),@Hometown,@Position,@Birthday,@EntryDate,@Phone,@MySelfInfo,@Expertise,@Hobby)
    update t_User set FName=@Name where FID=@ID
    select 1
end

";
            // The same rule holds for every field: {"FHobby":""} or no FHobby key at all gives
            // @Hobby = DBNull. On the update path that sets FHobby to NULL, so an omitted field
            // clears its column.
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@Sex",data["FSex"] != null && data["FSex"].ToString() != ""? data["FSex"].ToString() :(object)DBNull.Value), 
                new SqlParameter("@Hometown",data["FHometown"] != null && data["FHometown"].ToString() != ""? data["FHometown"].ToString() :(object)DBNull.Value), 
                new SqlParameter("@Position",data["FPosition"] != null && data["FPosition"].ToString() != ""? data["FPosition"].ToString() :(object)DBNull.Value), 
                new SqlParameter("@Birthday",data["FBirthday"] != null && data["FBirthday"].ToString() != ""? data["FBirthday"].ToString() :(object)DBNull.Value), 
                new SqlParameter("@EntryDate",data["FEntryDate"] != null && data["FEntryDate"].ToString() != ""? data["FEntryDate"].ToString() :(object)DBNull.Value), 
                new SqlParameter("@Phone",data["FPhone"] != null && data["FPhone"].ToString() != ""? data["FPhone"].ToString() :(object)DBNull.Value), 
                new SqlParameter("@MySelfInfo",data["FMySelfInfo"] != null && data["FMySelfInfo"].ToString() != ""? data["FMySelfInfo"].ToString() :(object)DBNull.Value), 
                new SqlParameter("@Expertise",data["FExpertise"] != null && data["FExpertise"].ToString() != ""? data["FExpertise"].ToString() :(object)DBNull.Value), 
                new SqlParameter("@Hobby",data["FHobby"] != null && data["FHobby"].ToString() != ""? data["FHobby"].ToString() :(object)DBNull.Value), 
                new SqlParameter("@ID",data["FID"] != null && data["FID"].ToString() != ""? data["FID"].ToString() :(object)DBNull.Value), 
                new SqlParameter("@Name",data["FName"] != null && data["FName"].ToString() != ""? data["FName"].ToString() :(object)DBNull.Value), 
            };
            // Result is picked from the first cell of the batch's first result set, which is the
            // select 1 of whichever branch ran.
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = Convert.ToInt32(sqlHelper.GetDataSet(strSql,param,CommandType.Text).Tables[0].Rows[0][0])>0?"操作成功":"操作失败",
            });
        }

        /// <summary>
        /// Lists every user with FBan = 0, ordered by name. Because profile data is left-joined, a
        /// user with no crm_User row still appears, with a null head portrait and phone.
        /// </summary>
        public string GetUserList()
        {
            // FDepartmentName joins the user's org nodes, each prefixed by its root node: the root
            // is the FParentID = 0 row with the same FCreateOrgID. FOR XML PATH('') concatenates
            // the ",root+node" pieces and STUFF strips the leading comma. Nodes "Sales" and
            // "Support" under root "HQ" give "HQSales,HQSupport". A user with no entries gets
            // NULL.
            string strSql= @"
            select t1.FID,t1.FName,FPosition,t2.FHeadPortraitUrl,t2.FPhone,t1.FMobilePhone,
            stuff((select ','+tog.FName+co.FName from crm_OrgStructure co left join crm_OrgStructure tog on co.FCreateOrgID=tog.FCreateOrgID and tog.FParentID=0 where exists(select FID from crm_OrgStructureEntry where FUserID=t1.FID and FID=co.FID) for xml path('')),1,1,'') FDepartmentName
            from t_User t1 
            left join crm_User t2 on t1.FID=t2.FID 
			where t1.FBan=0
            order by t1.FName 
            ";
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = sqlHelper.GetDataSet(strSql,null,CommandType.Text)
            });
        }


        public string GetFollowList(string FUserID)
        {
            // The FollowUser subquery matches the same pair as tf, so FollowID equals the listed
            // user's ID on every row. Duplicate crm_Follow rows for one pair repeat that user in
            // the output.
            string strSql = @"
            select t1.FID,t1.FMobilePhone,t1.FName,FPosition,
            stuff((select ','+tog.FName+co.FName from crm_OrgStructure co left join crm_OrgStructure tog on co.FCreateOrgID=tog.FCreateOrgID and tog.FParentID=0 where exists(select FID from crm_OrgStructureEntry where FUserID=t1.FID and FID=co.FID) for xml path('')),1,1,'') FDepartmentName,
            t2.FHeadPortraitUrl,ISNULL(FollowUser.FollowUserID,0) FollowID  
            from t_User t1 
            left join crm_User t2 on t1.FID=t2.FID 
            left join crm_Follow tf on tf.FollowUserID=t1.FID 
            left join (select FollowUserID from crm_Follow where FUserID=@FUserID) FollowUser on FollowUser.FollowUserID=t1.FID 
            where tf.FUserID=@FUserID 
            order by t1.FName 
            ";
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@FUserID",FUserID), 
            };
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = sqlHelper.GetDataSet(strSql, param, CommandType.Text)
            });
        }

        /// <summary>
        /// Returns the fans of FUserID: users whose crm_Follow row points at FUserID. FollowID
        /// shows whether FUserID follows the fan back. For example, if user 5 is followed by 8 and
        /// 9 and follows 8, the rows are 8 with FollowID 8 and 9 with FollowID 0.
        /// </summary>
        public string GetFansList(string FUserID)
        {
            string strSql = @"
            select t1.FID,t1.FName,FPosition,
            stuff((select ','+tog.FName+co.FName from crm_OrgStructure co left join crm_OrgStructure tog on co.FCreateOrgID=tog.FCreateOrgID and tog.FParentID=0 where exists(select FID from crm_OrgStructureEntry where FUserID=t1.FID and FID=co.FID) for xml path('')),1,1,'') FDepartmentName,
            t2.FHeadPortraitUrl,ISNULL(FollowUser.FollowUserID,0) FollowID 
            from t_User t1 
            left join crm_User t2 on t1.FID=t2.FID 
            left join crm_Follow tf on tf.FUserID=t1.FID 
            left join (select FollowUserID from crm_Follow where FUserID=@FUserID) FollowUser on FollowUser.FollowUserID=t1.FID 
            where tf.FollowUserID=@FUserID 
            order by t1.FName 
            ";
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@FUserID",FUserID), 
            };
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = sqlHelper.GetDataSet(strSql, param, CommandType.Text)
            });
        }


        /// <summary>
        /// Returns the name, head portrait, fan and follow counts, and work circle post count for
        /// ThirdManID. Missing crm_Fans data reads as 0. An unknown ThirdManID yields an empty
        /// table rather than an error.
        /// </summary>
        public string QueryMyPageInfo(int FUserID,int ThirdManID)
        {
            string strSql = @"
select t1.FName,t3.FHeadPortraitUrl,ISNULL(t4.FansNum,0) FansNum,ISNULL(t4.FollowNum,0) FollowNum,
ISNULL((select count(1) from crm_WorkCircle where FUserID=t1.FID),0) WorkCircleNum 
from t_User t1 
left join t_Emp t2 on t2.FID=t1.FEmpID  
left join crm_User t3 on t1.FID=t3.FID 
left join crm_Fans t4 on t4.FUserID=t1.FID 
where t1.FID=@ThirdManID 
";
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@FUserID",FUserID), 
                new SqlParameter("@ThirdManID",ThirdManID), 
            };
            // Any database exception is returned to the client as Code "showMessage" carrying the
            // exception message.
            try
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "ok",
                    Result = sqlHelper.GetDataSet(strSql, param, CommandType.Text)
                });
            }
            catch(Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "showMessage",
                    Result = ex.Message
                });
            }
        }

        /// <summary>
        /// Decides from IsExist whether to send an SMS code. "true" (registration) sends only when
        /// VerifyAccount finds no row for the phone. "Exist" (password reset) sends only when a row
        /// is found. Any other value, null included, sends unconditionally.
        /// </summary>
        public string GetVerify(string IsExist, string MobilePhone)
        {
            
            ApiResult ar = new ApiResult();
            try
            {
                if (IsExist == "true")
                {
                    //判断是否已注册
                    if (VerifyAccount(null, MobilePhone, null, null).Tables[0].Rows.Count < 1)
                    {
                        // The ApiResult built by SendMobilVerify replaces ar entirely, so its Code
                        // and Result reach the client as they are.
                        ar = SendMobilVerify(MobilePhone);
                    }
                    else
                    {
                        ar.Code = "showMessage";
                        ar.Result = "该手机号已被使用";
                    }
                }
                else if (IsExist == "Exist")
                {//忘记密码
                    if (VerifyAccount(null, MobilePhone, null, null).Tables[0].Rows.Count > 0)
                    {
                        ar = SendMobilVerify(MobilePhone);
                    }
                    else
                    {
                        ar.Code = "showMessage";
                        ar.Result = "该手机号未注册";
                    }
                }
                else
                {//只获取验证码
                    ar = SendMobilVerify(MobilePhone);
                }
            }
            catch (Exception ex)
            {
                // Failures in the lookup or in the send report Code "error", not the "showMessage"
                // used by the other methods here.
                ar.Code = "error";
                ar.Result = ex.Message;
            }
            return JsonHelper.ToJson(ar);
            
        }

        /// <summary>
        /// QueryTypeString holds comma-separated option keys, such as "1016,1017". A null string
        /// throws at Split. An empty string yields one key, "", and so one query.
        /// </summary>
        public string GetSelectData(string QueryTypeString ,int FUserID)
        {
            string[] QueryType = QueryTypeString.Split(',');
            string strSql = "";
            List<SqlParameter> keyParams = new List<SqlParameter>();
            // Each key gets its own SELECT with its own parameter, @Key0, @Key1 and so on. The
            // whole batch runs in one round trip, and result set i belongs to key i.
            for(int i=0;i<QueryType.Length;i++)
            {
                strSql += @"
                select tt.FID id,tt.FName [name] from t_SubMessage tt
                inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
                where t1.FBillID=23 and t1.FKey=@Key" + i + @" 
                order by tt.FNumber  
                ";
                // The parameter suffix must use the same index i as the SQL text, or the
                // statements would bind to the wrong values.
                keyParams.Add(new SqlParameter("@Key" + i, QueryType[i]));
            }

            DataSet ds = sqlHelper.GetDataSet(strSql, keyParams.ToArray(), CommandType.Text);
            

            string Item = "";
            // This builds "key":[rows] pairs in key order. For "1016,1017" the object begins
            // {"1016":[...],"1017":[...],.
            for (int i = 0; i < QueryType.Length; i++)
            {
                Item += "\"" + QueryType[i] + "\":" + JsonHelper.ToJson(ds.Tables[i]) + ",";
            }
            // The customer sea groups visible to FUserID are added under "SeaList", with their FID
            // and FName renamed to id and name to match the other lists.
            Item += "\"SeaList\":" + ReplaceSeaColumnName(new BLL_CRMPublic().GetSeaGroup((int)EnumBillKey.CRM_CustomerSea,FUserID)) + ",";
            

            // This is a second, fixed batch. Its table 0 is sexes and its table 1 is the 1014
            // options, and the lines below read them in that order.
            strSql = @"
            select FID id,FName [name] from t_Sex order by FID --性别 

            select tt.FID id,tt.FName [name] from t_SubMessage tt
            inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
            where t1.FBillID=23 and t1.FKey=1014 order by tt.FNumber --部门
            ";
            ds = sqlHelper.GetDataSet(strSql, null, CommandType.Text);


            Item += "\"sex\":" + JsonHelper.ToJson(ds.Tables[0]) + ",";
            Item += "\"1014\":" + JsonHelper.ToJson(ds.Tables[1]);

            // Only here does the text become a complete JSON object, and it is passed on as the
            // string Result, not as a DataSet.
            Item = "{" + Item + "}";

            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = Item
            });
        }

        /// <summary>
        /// Renames FID to id and FName to name on the first table in place, which changes the
        /// caller's DataSet, and leaves other columns untouched. The result is that sea lists take
        /// the same id/name shape as the t_SubMessage dropdowns.
        /// </summary>
        private string ReplaceSeaColumnName(DataSet ds)
        {
            foreach (DataColumn c in ds.Tables[0].Columns)
            {
                c.ColumnName = c.ColumnName == "FID" ? "id" : c.ColumnName == "FName" ? "name" : c.ColumnName;
            }
            return JsonHelper.ToJson(ds.Tables[0]);
        }

        /// <summary>
        /// Returns three tables for a cascading area picker. Table 0 holds the roots (FParentID =
        /// 0), table 1 their children, and table 2 their grandchildren. Each row's parentid matches
        /// an id (FCodeID) in the level above, and levels below the third are not returned.
        /// </summary>
        public string GetAddressSelectData()
        {
            string strSql = @"select FCodeID id,FName [name],FParentID parentid from t_Area where FParentID=0 " + Environment.NewLine + @" 
select FCodeID id,FName[name],FParentID parentid from t_Area where FParentID in(select FCodeID from t_Area where FParentID = 0) " + Environment.NewLine + @" 
select FCodeID id,FName[name],FParentID parentid from t_Area where FParentID in(select FCodeID from t_Area where FParentID in(select FCodeID from t_Area where FParentID = 0))";

            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = sqlHelper.GetDataSet(strSql, null, CommandType.Text)
            });
        }

        /// <summary>
        /// Delegates to _public.GetOneData with the customer bill key. Nothing is caught here, so
        /// exceptions reach the caller.
        /// </summary>
        public string QueryOneCustomer(int CustomerID)
        { 
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetOneData((int)EnumBillKey.CRM_Customer, CustomerID)
            });
        }


        /// <summary>
        /// Lists customer seas, newest FID first, each with ReceiveCount: the number of customers
        /// in that sea whose FToUser is NULL or 0, meaning no user has taken them.
        /// </summary>
        public string QuerySeaList(string Search)
        {
            string StrWhere = " 1=1 ";
            if (Search != null && Search.Trim() != "")
            {
                // A non-blank Search matches name, number, creator date or modifier date by LIKE.
                // A null or whitespace-only Search keeps the 1=1 filter and returns every sea.
                StrWhere = " t1.FName like @Search or t1.FNumber like @Search or t1.FBillerDate like @Search or t1.FModifierDate like @Search ";
            }
            string strSql = @"if object_id('tempdb..#table') is not null Begin " + Environment.NewLine + @" 
                    drop table #table " + Environment.NewLine + @" 
                    End " + Environment.NewLine;; 
strSql+=@"
select distinct t1.FID,t1.FName,ISNULL(t2.ReceiveCount,0) ReceiveCount  
from crm_CustomerSea t1 left join (select FToSeaID,count(1) ReceiveCount from crm_Customer group by FToSeaID,FToUser having FToUser is null or FToUser=0) t2 on t1.FID=t2.FToSeaID 

where  " + StrWhere + @"   order by t1.FID desc ";

            // The parameter is always added. With Search null, C# concatenation gives "%%", and
            // the 1=1 filter does not reference it anyway.
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@Search",'%'+Search+'%'), 
            };
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = sqlHelper.GetDataSet(strSql, param, CommandType.Text)
            });
        }

        /// <summary>
        /// Returns how many records of sea Sea are held by FUserID, alongside the sea's FMax (NULL
        /// reads as 0). For example, sea 3 with FMax 20 where the user holds 5 customers gives
        /// count 5 and FMax 20. A missing sea gives an empty table.
        /// </summary>
        public string QuerySeaReceiveCount(int Sea,int FBillID,int FUserID)
        {
            // Only the customer bill key selects the customer tables; any other FBillID uses the
            // sale-lead tables. The table names can therefore only be one of these two fixed
            // pairs.
            string TableName = FBillID == (int)EnumBillKey.CRM_Customer ? "crm_Customer" : "crm_SaleLead"; 
            string SeaTableName = FBillID == (int)EnumBillKey.CRM_Customer ? "crm_CustomerSea" : "crm_SaleLeadSea"; 
            string strSql = @"
select ISNULL(t2.[count],0) [count],ISNULL(t1.FMax,0) FMax from " + SeaTableName + @" t1 
left join (select COUNT(1) [count],FToSeaID from " + TableName + @" group by FToSeaID,FToUser having FToUser=@FUserID) t2 on t1.FID=t2.FToSeaID where t1.FID=@Sea 
";
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@Sea",Sea), 
                new SqlParameter("@FUserID",FUserID), 
            };
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = sqlHelper.GetDataSet(strSql, param, CommandType.Text)
            });
        }

        /// <summary>
        /// Returns two single-row tables for a customer: its contact count, and the count of sale
        /// leads whose FID equals the customer's FSaleLead. A customer with no FSaleLead, or an
        /// unknown customer, gives 0 for the second.
        /// </summary>
        public string GetCustomerRelatedInformation(string CustomerID)
        {
            string strSql = @"
select COUNT(1) ContactNum from crm_CustContact where FID=@FID 
select COUNT(1) SaleleadNum from crm_SaleLead where FID=(select FSaleLead from crm_Customer where FID=@FID)
";
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@FID",CustomerID),
            };
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = sqlHelper.GetDataSet(strSql, param, CommandType.Text)
            });
        }

        /// <summary>
        /// Contacts are addressed by FEntryID, the same key QueryContactTeam uses against
        /// crm_CustContact.
        /// </summary>
        public string QueryOneContact(int FEntryID)
        {
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetOneData((int)EnumBillKey.CRM_CustContact, FEntryID)
            });
        }

        /// <summary>
        /// Returns sexes plus the 1014 and 1016 option lists as one hand-built JSON object. The
        /// commented-out block in the SQL is not executed, so the batch yields exactly three
        /// tables.
        /// </summary>
        public string GetContactSelectData()
        {
            string strSql = @"
            select FID id,FName [name] from t_Sex order by FID --性别 

            select tt.FID id,tt.FName [name] from t_SubMessage tt
            inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
            where t1.FBillID=23 and t1.FKey=1014 order by tt.FNumber --部门

            select tt.FID id,tt.FName [name] from t_SubMessage tt
            inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
            where t1.FBillID=23 and t1.FKey=1016 order by tt.FNumber --线索来源

            /*select tt.FID id,tt.FName [name] from t_SubMessage tt
            inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
            where t1.FBillID=23 and t1.FKey=1015 order by tt.FID --职位*/
            ";
            // The Tables[0..2] reads below depend on the statement order in strSql.
            DataSet ds = sqlHelper.GetDataSet(strSql, null, CommandType.Text);

            string Item = "";
            Item += "\"sex\":" + JsonHelper.ToJson(ds.Tables[0]) + ",";
            Item += "\"1014\":" + JsonHelper.ToJson(ds.Tables[1]) + ",";
            Item += "\"1016\":" + JsonHelper.ToJson(ds.Tables[2]);

            Item = "{" + Item + "}";

            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = Item
            });
        }

        /// <summary>
        /// Pages through sale leads, ten rows per page, through _public.GetListData. QueryType
        /// labels map to filter codes: all is -1, mine is -2, participating is -3, and not followed
        /// up for 7 days is -4. An unrecognised label leaves 0.
        /// </summary>
        public string QuerySaleLeadList(int Page,int FUserID,string QueryType,string Search,string OrderByText,string Order,int CustomerID)
        {
            int qt = 0;
            switch(QueryType)
            {
                case "全部": qt = -1; break;
                case "我负责的": qt = -2; break;
                case "我参与的": qt = -3; break;
                case "7天未跟进的": qt = -4; break;
            }
            // Only the creation-date label selects FBillerDate; any other value, null included,
            // sorts by FID. The client's text itself never reaches GetListData. Order, however, is
            // passed through unchanged.
            if (OrderByText == "创建日期")
            {
                OrderByText = " FBillerDate ";
            }
            else
            {
                OrderByText = " FID ";
            }
            // Failures from the list query come back as Code "showMessage" with the exception
            // message.
            try
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "ok",
                    Result = _public.GetListData((int)EnumBillKey.CRM_SaleLead, FUserID, Page, 10, qt, Search, OrderByText, Order)
                });
            }
            catch(Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "showMessage",
                    Result = ex.Message
                });
            }
        }

        /// <summary>
        /// Loads one sale lead by ID, turning exceptions into Code "showMessage" as the list method
        /// does.
        /// </summary>
        public string QueryOneSaleLead(int LeadID)
        {
            try
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "ok",
                    Result = _public.GetOneData((int)EnumBillKey.CRM_SaleLead, LeadID)
                });
            }
            catch(Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "showMessage",
                    Result = ex.Message
                });
            }
        }

        /// <summary>
        /// Builds the sale-lead form options: sexes, the sale-lead sea groups visible to FUserID
        /// under "salelead", and the 1016, 1014 and 1017 lists.
        /// </summary>
        public string GetSaleleadSelectData(int FUserID)
        {
            string strSql = @"
            select FID id,FName [name] from t_Sex order by FID --性别

            select tt.FID id,tt.FName [name] from t_SubMessage tt
            inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
            where t1.FBillID=23 and t1.FKey=1016 order by tt.FNumber --线索来源 

            select tt.FID id,tt.FName [name] from t_SubMessage tt
            inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
            where t1.FBillID=23 and t1.FKey=1014 order by tt.FNumber --部门

            select tt.FID id,tt.FName [name] from t_SubMessage tt
            inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
            where t1.FBillID=23 and t1.FKey=1017 order by tt.FNumber --所属行业

            /*select tt.FID id,tt.FName [name] from t_SubMessage tt
            inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
            where t1.FBillID=23 and t1.FKey=1015 order by tt.FID --职位*/
            ";
            // Table order here is sex, 1016, 1014, 1017, which is not the order of the JSON keys.
            // The index reads below must follow the SQL, not the output.
            DataSet ds = sqlHelper.GetDataSet(strSql, null, CommandType.Text);

            string Item = "";
            Item += "\"sex\":" + JsonHelper.ToJson(ds.Tables[0]) + ",";
            // Sea groups come from the shared _public instance, whereas GetSelectData creates a
            // new BLL_CRMPublic. Both rename the columns to id/name.
            Item += "\"salelead\":" + ReplaceSeaColumnName(_public.GetSeaGroup((int)EnumBillKey.CRM_SaleLeadSea,FUserID)) + ",";
            Item += "\"1016\":" + JsonHelper.ToJson(ds.Tables[1]) + ",";
            Item += "\"1014\":" + JsonHelper.ToJson(ds.Tables[2]) + ",";
            Item += "\"1017\":" + JsonHelper.ToJson(ds.Tables[3]);

            Item = "{" + Item + "}";

            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = Item
            });
        }


        /// <summary>
        /// Returns a customer's team. First the crm_CustomerTeam rows, with their FPower, are
        /// copied into #table. Then, if the customer exists, a row for its FToUser with FPower 999
        /// is appended. An owner who also has a team row therefore appears twice.
        /// </summary>
        public string QueryCustomerTeam(string ID)
        {
            // The drop guard clears a #table left on the same connection, because SELECT INTO
            // fails if the table already exists. Only the final select * returns rows, so the
            // DataSet has one table.
            string strSql = @"
if object_id('tempdb..#table') is not null Begin 
drop table #table 
End 
    select t1.FUserID,t2.FName,t1.FPower,t3.FHeadPortraitUrl into #table 
    from crm_CustomerTeam t1 
    left join t_User t2 on t1.FUserID=t2.FID 
    left join crm_User t3 on t2.FID=t3.FID
    where t1.FID=@CustomerID
    if((select count(1) from crm_customer where FID=@CustomerID)>0)
    begin
        insert into #table(FUserID,FName,FPower,FHeadPortraitUrl) values
        (
            (select FToUser from crm_Customer where FID=@CustomerID),
            (select FName from t_User where FID=(select FToUser from crm_Customer where FID=@CustomerID)),
            999,
            (select FHeadPortraitUrl from crm_User where FID=(select FToUser from crm_Customer where FID=@CustomerID))
        )
    end
    select * from #table
drop table #table 
";
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@CustomerID",ID), 
            };
            try
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "ok",
                    Result = sqlHelper.GetDataSet(strSql, param, CommandType.Text)
                });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "showMessage",
                    Result = ex.Message
                });
            }
        }

        /// <summary>
        /// Same procedure as QueryCustomerTeam but over crm_SaleLeadTeam and crm_SaleLead, with the
        /// owner row taken from the sale lead's FToUser.
        /// </summary>
        public string QuerySaleLeadTeam(string ID)
        {
            string strSql = @"
if object_id('tempdb..#table') is not null Begin 
drop table #table 
End 
    select t1.FUserID,t2.FName,t1.FPower,t3.FHeadPortraitUrl into #table 
    from crm_SaleLeadTeam t1 
    left join t_User t2 on t1.FUserID=t2.FID 
    left join crm_User t3 on t2.FID=t3.FID
    where t1.FID=@Sale
    if((select count(1) from crm_SaleLead where FID=@Sale)>0)
    begin
        insert into #table(FUserID,FName,FPower,FHeadPortraitUrl) values
        (
            (select FToUser from crm_SaleLead where FID=@Sale),
            (select FName from t_User where FID=(select FToUser from crm_SaleLead where FID=@Sale)),
            999,
            (select FHeadPortraitUrl from crm_User where FID=(select FToUser from crm_SaleLead where FID=@Sale))
        )
    end
    select * from #table
drop table #table 
";
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@Sale",ID), 
            };
            try
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "ok",
                    Result = sqlHelper.GetDataSet(strSql, param, CommandType.Text)
                });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "showMessage",
                    Result = ex.Message
                });
            }
        }

        /// <summary>
        /// Contacts are looked up by FEntryID in crm_CustContact, while team rows are matched on
        /// crm_CustContactTeam.FID against that same value.
        /// </summary>
        public string QueryContactTeam(string ID)
        {
            string strSql = @"
if object_id('tempdb..#table') is not null Begin 
drop table #table 
End 
    select t1.FUserID,t2.FName,t1.FPower,t3.FHeadPortraitUrl into #table 
    from crm_CustContactTeam t1 
    left join t_User t2 on t1.FUserID=t2.FID 
    left join crm_User t3 on t2.FID=t3.FID
    where t1.FID=@EntryID
    if((select count(1) from crm_CustContact where FEntryID=@EntryID)>0)
    begin
        insert into #table(FUserID,FName,FPower,FHeadPortraitUrl) values
        (
            (select FToUser from crm_CustContact where FEntryID=@EntryID),
            (select FName from t_User where FID=(select FToUser from crm_CustContact where FEntryID=@EntryID)),
            999,
            (select FHeadPortraitUrl from crm_User where FID=(select FToUser from crm_CustContact where FEntryID=@EntryID))
        )
    end
    select * from #table
drop table #table 
";
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@EntryID",ID), 
            };
            try
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "ok",
                    Result = sqlHelper.GetDataSet(strSql, param, CommandType.Text)
                });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult()
                {
                    Code = "showMessage",
                    Result = ex.Message
                });
            }
        }

        /// <summary>
        /// Sets one member's FPower on an existing team row. The team table follows FBillID: the
        /// customer key selects crm_CustomerTeam, the contact key crm_CustContactTeam, and any
        /// other value crm_SaleLeadTeam.
        /// </summary>
        public string GiveTeamMeberJurisdiction(string Member,string FID,string Type,int FBillID)
        {
            string strSql="";
            //执行或调整权限
            string CrmTeamName=FBillID == (int)EnumBillKey.CRM_Customer ? "crm_CustomerTeam" : FBillID == (int)EnumBillKey.CRM_CustContact ? "crm_CustContactTeam" : "crm_SaleLeadTeam";
            // "add" sets FPower to 1 and every other Type sets it to 0. The owner row with 999
            // exists only in the team query output, so it is not touched here.
            if(Type=="add")
            {
                strSql=@"update " + CrmTeamName + @" set FPower=1 where FUserID=@Member and FID=@FID ";
            }
            else
            {
                strSql = @"update " + CrmTeamName + @" set FPower=0 where FUserID=@Member and FID=@FID ";
            }
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@Member",Member), 
                new SqlParameter("@FID",FID), 
            };
            // No row is inserted when the member is missing, so 0 rows are affected and the
            // failure text is returned. Two matching rows count as 2, which still returns the
            // success text.
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = sqlHelper.ExecuteNonQuery(strSql, param, CommandType.Text)>0?"操作成功":"操作失败"
            });
        }
    }
}
