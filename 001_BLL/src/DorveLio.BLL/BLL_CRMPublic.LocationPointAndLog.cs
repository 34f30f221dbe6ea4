/*
 * Provides CRM business operations: screening user text through an external content-check API,
 * checking a user's button permissions, and maintaining location (check-in) points. It also
 * generates and validates work-order QR codes, saves customer ratings for service orders, and
 * lists operation logs, login logs and company users. Write methods first run a permission check
 * (IsHaveButtomPower) or a status and QR-code check, then a content check, and only then reach the
 * database through the shared sqlHelper. Most methods return "OK" on success or a Chinese message
 * string on refusal. Paged queries return the total count as the first table and the requested
 * page as the second.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Configuration;
using DorveLio.Module;
using DorveLio.Help;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// 提交内容安全
        /// </summary>
        /// <param name="Str">要检测的内容</param>
        public ApiResult TextSecCheck(string Str)
        {
            // Gets an access token first. If that fails, the method returns Code "ok" with an
            // empty Result, so the content is let through rather than blocked.
            ApiResult result = GetWxAccess_Token();

            if (result.Code != "ok")
            {
                result.Code = "ok";
                result.Result = "";
                return result;
            }

            // Preset to the failure code; only errcode 0 below turns it back to "ok". Every other
            // answer, and any failure while parsing, leaves showMessage with Result holding the
            // text to display.
            result.Code = "showMessage";

            // JsonConvert.ToString quotes and escapes the text, so quotes or newlines in Str still
            // give valid JSON, e.g. {"content":"a\"b"}.
            byte[] bs = System.Text.Encoding.UTF8.GetBytes("{\"content\":" + JsonConvert.ToString(Str) + "}");
            // The token currently held in result.Result becomes the access_token query parameter.
            // Result is then reused below for the outcome message.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(string.Format(ConfigurationManager.AppSettings["WxApiUrl"] + "wxa/msg_sec_check?access_token={0}", result.Result));
            req.Method = "POST";
            req.ContentType = "application/json";
            req.ContentLength = bs.Length;
            req.Date = System.DateTime.Now;
            req.GetRequestStream().Write(bs, 0, bs.Length);

            // Network or HTTP errors from GetResponse happen outside the try block and propagate
            // to the caller.
            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            StreamReader reader = new StreamReader(resp.GetResponseStream(), Encoding.GetEncoding("utf-8"));

            try
            {
                JObject jo = (JObject)JsonConvert.DeserializeObject(reader.ReadToEnd());
                // errcode 0 means the content passed. 87014 gets a fixed message saying the text
                // contains illegal content. Any other code returns the API's own errmsg.
                switch (jo["errcode"].ToString())
                {
                    case "0":
                        result.Code = "ok";
                        break;
                    case "87014":
                        result.Result = "含有违法违规内容";
                        break;
                    default:
                        result.Result = jo["errmsg"].ToString();
                        break;
                }
            }
            catch (Exception)
            {
                result.Result = "接口调用异常，请稍后重试";
            }
            finally
            {
                // Closing in finally releases the reader and response even when parsing throws.
                reader.Close();
                resp.Close();
            }

            return result;
        }

        /// <summary>
        /// 提交内容安全
        /// </summary>
        /// <param name="file">要检测的内容</param>
        public ApiResult ImgSecCheck(System.IO.Stream file)
        {
            // Same token handling as TextSecCheck: a token failure returns "ok" with an empty
            // Result.
            ApiResult result = GetWxAccess_Token();

            if (result.Code != "ok")
            {
                result.Code = "ok";
                result.Result = "";
                return result;
            }

            result.Code = "showMessage";

            byte[] bs = System.Text.Encoding.UTF8.GetBytes("{\"content\":\"" + file + "\"}");
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(string.Format(ConfigurationManager.AppSettings["WxApiUrl"] + "wxa/msg_sec_check?access_token={0}", result.Result));
            req.Method = "POST";
            req.ContentType = "application/json";
            req.ContentLength = bs.Length;
            req.Date = System.DateTime.Now;
            req.GetRequestStream().Write(bs, 0, bs.Length);

            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            StreamReader reader = new StreamReader(resp.GetResponseStream(), Encoding.GetEncoding("utf-8"));

            try
            {
                JObject jo = (JObject)JsonConvert.DeserializeObject(reader.ReadToEnd());
                // Same errcode mapping as TextSecCheck, differing only in the wording of the 87014
                // message.
                switch (jo["errcode"].ToString())
                {
                    case "0":
                        result.Code = "ok";
                        break;
                    case "87014":
                        result.Result = "内容含有违法违规内容";
                        break;
                    default:
                        result.Result = jo["errmsg"].ToString();
                        break;
                }
            }
            catch (Exception)
            {
                result.Result = "接口调用异常，请稍后重试";
            }
            finally
            {
                reader.Close();
                resp.Close();
            }

            return result;
        }


        /// <summary>
        /// 验证是否有此按钮权限
        /// </summary>
        public string IsHave_WorkServer_BtnJurisdiction(int FUserID, string FType)
        {
            string sql = "";
            // Admins get every button name under node 63 of t_Tree; other users get the distinct
            // button IDs their roles grant for bill 63. STUFF with FOR XML PATH joins the rows
            // into one comma-separated string such as "A,B,C".
            if (IsAdminRole(FUserID))
            {
                sql = "select FBtnID=STUFF((SELECT ','+FName FROM t_Tree where FType=9 and FParentID=63 FOR XML PATH('')), 1, 1, '')";
            }
            else
            {
                sql = @"
                        select STUFF((SELECT ','+tt.FBtnID FROM
                        (
                        select tt.FBtnID from t_RoleMenu tt
                        inner join (select tt.FID from t_RoleOrg tt left join t_RoleUser t1 on tt.FID=t1.FID where FUserID=" + FUserID + @")t1
                        on tt.FID=t1.FID where FBillID=63 group by tt.FBillID,tt.FBtnID) tt
                        FOR XML PATH('')), 1, 1, '') FBtnID
                    ";

            }
            DataSet ds = sqlHelper.GetDataSet(sql);

            // The outer select has no FROM, so it returns one row even when nothing matches. Its
            // NULL value reads as an empty string.
            if (ds.Tables[0].Rows.Count < 1)
            {
                return "无此按钮的点击权限！";
            }


            string FBtnID1 = ds.Tables[0].Rows[0][0].ToString();

            // FType "all" returns the raw comma-separated list instead of a check result.
            if (FType == "all")
            {
                return FBtnID1;
            }

            //判断是否多个返回
            if (FBtnID1.IndexOf(",") != -1)
            {
                string[] s = FBtnID1.Split(',');

                // Grants are hierarchical: "ts确认" passes if the user holds "区域主管确认" or "技术负责人确认",
                // and "区域主管确认" also passes with "技术负责人确认". Otherwise an exact trimmed match is
                // needed. E.g. list "技术负责人确认,导出" with FType "ts确认" returns OK on the first entry.
                for (int i = 0; i < s.Length; i++)
                {
                    if (FType.Trim() == "ts确认")
                    {
                        if (s[i].Trim() == "区域主管确认" || s[i].Trim() == "技术负责人确认")
                        {
                            return "OK";
                        }
                    }

                    if (FType.Trim() == "区域主管确认")
                    {
                        if (s[i].Trim() == "技术负责人确认")
                        {
                            return "OK";
                        }
                    }

                    if (FType.Trim() == s[i].Trim())
                    {
                        return "OK";
                    }
                }

                return "无此按钮的点击权限！";
            }

            // Single-entry list: the same three rules, applied to the whole string.
            if (FType.Trim() == "ts确认")
            {
                if (FBtnID1.Trim() == "区域主管确认" || FBtnID1.Trim() == "技术负责人确认")
                {
                    return "OK";
                }
            }

            if (FType.Trim() == "区域主管确认")
            {
                if (FBtnID1.Trim() == "技术负责人确认")
                {
                    return "OK";
                }
            }

            //自己与自己判断
            if (FType.Trim() == FBtnID1.Trim())
            {
                return "OK";
            }
            return "无此按钮的点击权限！";
        }

        /// <summary>
        /// 添加打卡点
        /// </summary>
        public string SubmitLocationPoint(string Data, int FUserID)
        {
            // Data must hold FObject, FBillID and poi_cur; address and FCustomName are optional. A
            // missing required key throws when its value is read.
            JObject jo = (JObject)JsonConvert.DeserializeObject(Data);

            if (jo["FCustomName"] != null)
            {

                // The custom name is screened before the permission check, and a rejection returns
                // the moderation message unchanged.
                ApiResult result = this.TextSecCheck(jo["FCustomName"].ToString());
                if (result.Code != "ok")
                {
                    return result.Result.ToString();
                }
            }

            // Permission is checked against the CRM_Customer bill, whatever FBillID Data carries.
            string FBtnID1 = IsHaveButtomPower(FUserID, (int)EnumBillKey.CRM_Customer, "打卡点维护");
            if (FBtnID1 != "OK")
            {
                return FBtnID1;
            }

            string sql = @"
            insert into crm_LocationPoint(FObject,FBillID,FLongitude,FLatitude,FLocation,FCustomName) values(@FObject,@FBillID,@FLongitude,@FLatitude,@FLocation,@FCustomName)
            ";
            // poi_cur is "latitude,longitude": "31.23,121.47" gives FLatitude 31.23 and FLongitude
            // 121.47, both passed as strings. An empty address or name is stored as NULL.
            SqlParameter[] p = {
                new SqlParameter("@FObject",Convert.ToInt32(jo["FObject"].ToString())),
                new SqlParameter("@FBillID",Convert.ToInt32(jo["FBillID"].ToString())),
                new SqlParameter("@FLatitude",jo["poi_cur"].ToString().Split(',')[0]),
                new SqlParameter("@FLongitude",jo["poi_cur"].ToString().Split(',')[1]),
                new SqlParameter("@FLocation",jo["address"] != null ? (jo["address"].ToString() == "" ? DBNull.Value : (object)jo["address"].ToString()) : DBNull.Value),
                new SqlParameter("@FCustomName",jo["FCustomName"] != null ? (jo["FCustomName"].ToString() == "" ? DBNull.Value : (object)jo["FCustomName"].ToString()) : DBNull.Value)
            };

            if (sqlHelper.ExecuteNonQuery(sql, p) > 0)
            {
                // The operation log is written only after at least one row was inserted, keyed by
                // the point's owning bill and object.
                OperationLog(Convert.ToInt32(jo["FBillID"].ToString()), jo["FObject"].ToString(), FUserID, "新增定位点");
                return "OK";
            }
            return "保存失败";
        }

        /// <summary>
        /// 生成以逗号分隔的编号参数
        /// </summary>
        private string BuildFIDParameters(string FID, List<SqlParameter> parameters)
        {
            // Turns "3, 5,8" into the text "@FID0,@FID1,@FID2" and adds parameters holding the
            // trimmed values "3", "5" and "8". A null FID yields one parameter holding an empty
            // string. Each SQL statement needs a fresh list, or the @FID names would repeat.
            string[] ids = (FID ?? "").Split(',');
            string names = "";
            for (int i = 0; i < ids.Length; i++)
            {
                names += (i == 0 ? "" : ",") + "@FID" + i;
                parameters.Add(new SqlParameter("@FID" + i, ids[i].Trim()));
            }
            return names;
        }


        /// <summary>
        /// 删除打卡点
        /// </summary>
        public string RemoveLocationPoint(string FID, int FUserID, int FObjectID, int FBillID)
        {
            string FBtnID1 = IsHaveButtomPower(FUserID, (int)EnumBillKey.CRM_Customer, "打卡点维护");
            if (FBtnID1 != "OK")
            {
                return FBtnID1;
            }

            List<SqlParameter> ps = new List<SqlParameter>();
            string sql = @"
            select COUNT(distinct(FLocationPoint)) from crm_WorkCircle where FLocationPoint in(" + BuildFIDParameters(FID, ps) + ")\r\n            ";
            int num;
            try
            {
                // Counts how many of the requested points crm_WorkCircle references. If the query
                // throws, the count is taken as zero and deletion goes ahead.
                num = sqlHelper.ExecuteScalar(sql, ps.ToArray());
            }
            catch (Exception)
            {
                num = 0;
            }

            // The split only chooses between the single-point and multi-point messages; a null FID
            // throws here.
            string[] str = FID.Split(',');

            if (num != 0)
            {
                if (str.Length == 1)
                {
                    return "该定位点已被使用，无法删除";
                }
                else
                {
                    return "包含已被使用的定位点，无法进行操作";
                }
            }

            // The list is rebuilt so the delete gets its own @FID parameter objects rather than
            // those used by the count query.
            ps = new List<SqlParameter>();
            sql = @"
            delete from crm_LocationPoint where FID in(" + BuildFIDParameters(FID, ps) + ")\r\n            ";

            if (sqlHelper.ExecuteNonQuery(sql, ps.ToArray()) > 0)
            {
                // The log entry records the owner object and bill passed in, not the deleted point
                // IDs.
                OperationLog(FBillID, FObjectID.ToString(), FUserID, "删除定位点");
                return "OK";
            }
            return "操作失败";
        }

        /// <summary>
        /// 禁用打卡点
        /// </summary>
        public string BanLocationPoint(string Type, string FID, int FUserID, int FObjectID, int FBillID)
        {
            string FBtnID1 = IsHaveButtomPower(FUserID, (int)EnumBillKey.CRM_Customer, "打卡点维护");
            if (FBtnID1 != "OK")
            {
                return FBtnID1;
            }

            List<SqlParameter> ps = new List<SqlParameter>();
            // Type becomes the FBan value for every listed ID. The log entry below uses the same
            // disabling text whatever Type holds.
            string sql = @"
            update crm_LocationPoint set FBan=@FBan where FID in(" + BuildFIDParameters(FID, ps) + ")\r\n            ";
            ps.Add(new SqlParameter("@FBan", Type));
            if (sqlHelper.ExecuteNonQuery(sql, ps.ToArray()) > 0)
            {
                OperationLog(FBillID, FObjectID.ToString(), FUserID, "禁用定位点");
                return "OK";
            }
            return "操作失败";
        }

        /// <summary>
        /// 获取定位点数据
        /// </summary>
        public DataSet GetLocationPointTable(int FID, int FBillID, int Page, int Limit)
        {
            // Page is 1-based. After the decrement, page 2 with Limit 10 selects num > 10, i.e.
            // rows 11 to 20, newest FID first. The first table holds the total count.
            Page--;
            string sql = @"
            if object_id('tempdb..#point') is not null Begin
            	drop table #point
            End 
            select *,ROW_NUMBER()over(order by FID desc) num into #point from crm_LocationPoint where FObject=" + FID + @" and FBillID=" + FBillID + @"
            " + @"
            select count(1) from #point
            select top " + Limit + @" * from #point where num>" + Page * Limit + @"
            drop table #point;
            ";
            return sqlHelper.GetDataSet(sql);
        }

        /// <summary>
        /// 获取所有定位点（导出用）
        /// </summary>
        public DataSet GetAllLocationPoint(int FID, int FBillID)
        {
            // Unpaged form of the same filter, returning every point of the object and bill.
            string sql = "select * from crm_LocationPoint where FObject=" + FID + " and FBillID=" + FBillID + "";
            return sqlHelper.GetDataSet(sql);
        }


        /// <summary>
        /// 获取服务数据客户评价
        /// </summary>
        public DataSet Comment_GetWorkServerData(int FID)
        {
            // Returns one work order's number, date, requesting customer name (from crm_Customer),
            // service customer name and problem description.
            string sql = @"
            select FServiceNo,FDate,t2.FName FReqCustName,FServiceCustName,FProblemDes from crm_WorkServiceReq t1
			left join crm_Customer t2 on t1.FReqCustID=t2.FID 
			where t1.FID=" + FID + @"
            ";
            return sqlHelper.GetDataSet(sql);
        }


        /// <summary>
        /// 工单二微码是否失效
        /// </summary>
        public string WorkServerCodeEffective(int FID, string CodeID, bool Invalid = true)
        {
            // A row matches only if CodeID equals the stored FCodeID. With Invalid true it must
            // also be under 7 days since FCodeDate; a code made on day 1 passes until the same
            // time on day 8. A null CodeID is compared as an empty string.
            string sql = "select COUNT(1) from crm_WorkServiceReq where FID=" + FID + " and FCodeID=@FCodeID " + (Invalid ? " and getdate()<DATEADD(DD,7,FCodeDate)" : "");
            SqlParameter[] p = { new SqlParameter("@FCodeID", CodeID ?? "") };

            if (sqlHelper.ExecuteScalar(sql, p) <= 0)
            {
                return "二维码已失效";
            }
            else
            {
                return "OK";
            }
        }

        /// <summary>
        /// 添加工单生成二维码
        /// </summary>
        public string InsertWorkServerCode(int FID, string CodeID, int FUserID)
        {
            // The status expression admits FServiceStatus 4 or 5, and 9 only while less than 7
            // days have passed since FStatementDate.
            if (!GetWorkServerStatic(FID.ToString(), "4 or FServiceStatus=5 or(FServiceStatus=9 and getdate()<DATEADD(DD,7,FStatementDate))"))
            {
                return "该服务工单已结单超过7天，不允许生成二维码";
            }

            // Stores the new code with the server's current time; WorkServerCodeEffective measures
            // the 7-day validity from this FCodeDate.
            string sql = @"update crm_WorkServiceReq set FCodeID=@FCodeID,FCodeDate='" + System.DateTime.Now.ToString() + "' where FID=" + FID;
            SqlParameter[] p = { new SqlParameter("@FCodeID", CodeID ?? "") };

            if (sqlHelper.ExecuteNonQuery(sql, p) > 0)
            {
                // 63 is the bill ID used for service work-order logs, the same value handled by
                // case 63 in OperationLogList.
                OperationLog(63, FID.ToString(), FUserID, "生成二维码");
                return "OK";
            }
            return "二维码生成失败";
        }

        /// <summary>
        /// 服务页面提交评价(修改删除本次评价的内容，在插入)
        /// </summary>
        public string SubmitWorkServerComment(int FWorkServerID, string Data, string ImagePaths)
        {
            // Same status window as InsertWorkServerCode, so a rating is accepted only while a QR
            // code could still be generated.
            if (!GetWorkServerStatic(FWorkServerID.ToString(), "4 or FServiceStatus=5 or(FServiceStatus=9 and getdate()<DATEADD(DD,7,FStatementDate))"))
            {
                return ("该服务工单已结单超过7天，不允许评价");
            }

            JObject jo = (JObject)JsonConvert.DeserializeObject(Data);
            // A missing FCodeID becomes an empty string so the lookup below does not throw.
            jo["FCodeID"] = (jo["FCodeID"] == null ? "" : jo["FCodeID"].ToString());



            // Invalid false skips the 7-day limit, so the code only has to equal the stored
            // FCodeID. Because FCodeID is set to null further down, each generated code admits one
            // submission.
            if (WorkServerCodeEffective(FWorkServerID, jo["FCodeID"].ToString(), false) != "OK")
            {
                return "二维码已失效，无法提交评价";
            }

            // Each key is a new GUID paired with the SQL text, so keys never collide. A null value
            // means the statement has no parameters. The whole set runs through
            // ExecuteSqlTranParas.
            Dictionary<object[], SqlParameter[]> list = new Dictionary<object[], SqlParameter[]>();
            string sql;
            SqlParameter[] p;
            if (jo["RemainingProblems"] != null || jo["Opinions"] != null)
            {
                // When both fields are present only RemainingProblems is screened here; the
                // combined text is checked again before execution.
                string temp = jo["RemainingProblems"] != null ? jo["RemainingProblems"].ToString() : jo["Opinions"] != null ? jo["Opinions"].ToString() : "";

                if (temp.Trim() != "")
                {
                    ApiResult result = this.TextSecCheck(temp);

                    if (result.Code != "ok")
                    {
                        return result.Result.ToString();
                    }
                }
            }

            // The previous customer rating (FType 2) and its images (FType 5) are deleted first,
            // so a resubmission replaces them instead of adding duplicates.
            sql = @"delete crm_WorkServerComment where FWorkServerID=" + FWorkServerID + " and FType=2 ";
            list.Add(new object[] { Guid.NewGuid(), sql }, null);

            sql = @"delete crm_WorkServiceImages where FType=5 and FWorkServiceID=" + FWorkServerID;
            list.Add(new object[] { Guid.NewGuid(), sql }, null);


            // SCOPE_IDENTITY returns the new comment's ID to the batch caller.
            sql = @"
            insert into crm_WorkServerComment(FWorkServerID,FDate,FType,FProblemSolving,FRemainingProblems,FServiceAttitude,FTesponseTime,FTimely,FReasonable,FTechnicalLevel,FOpinions) 
            values(@FWorkServerID,@FDate,2,@FProblemSolving,@FRemainingProblems,@FServiceAttitude,@FTesponseTime,@FTimely,@FReasonable,@FTechnicalLevel,@FOpinions)
            SELECT SCOPE_IDENTITY(); " + System.Environment.NewLine;

            // ProblemSolving, ServiceAttitude, TesponseTime, Timely, Reasonable and TechnicalLevel
            // are required in Data and throw if absent. The free-text fields become NULL when
            // missing or empty.
            p = new SqlParameter[]{
                    new SqlParameter("@FWorkServerID",FWorkServerID),
                    new SqlParameter("@FDate",System.DateTime.Now.ToString()),
                    new SqlParameter("@FProblemSolving",jo["ProblemSolving"].ToString()),
                    new SqlParameter("@FRemainingProblems",jo["RemainingProblems"]!=null?(jo["RemainingProblems"].ToString()==""?DBNull.Value:(object)jo["RemainingProblems"].ToString()):DBNull.Value),
                    new SqlParameter("@FServiceAttitude",jo["ServiceAttitude"].ToString()),
                    new SqlParameter("@FTesponseTime",jo["TesponseTime"].ToString()),
                    new SqlParameter("@FTimely",jo["Timely"].ToString()),
                    new SqlParameter("@FReasonable",jo["Reasonable"].ToString()),
                    new SqlParameter("@FTechnicalLevel",jo["TechnicalLevel"].ToString()),
                    new SqlParameter("@FOpinions",jo["Opinions"]!=null?(jo["Opinions"].ToString()==""?DBNull.Value:(object)jo["Opinions"].ToString()):DBNull.Value)};
            list.Add(new object[] { Guid.NewGuid(), sql }, p);




            // ImagePaths is comma-separated, and an empty string or the literal "null" means no
            // images. "a.jpg,b.jpg" builds "select @FWorkServerID,5,@Images0 union all select
            // @FWorkServerID,5,@Images1", inserting two rows in one statement.
            if (ImagePaths.Length > 0 && ImagePaths != "null")
            {
                string s = "";
                List<SqlParameter> sqlps = new List<SqlParameter>();
                var images = ImagePaths.Split(',');
                for (var i = 0; i < images.Length; i++)
                {
                    if (s == "")
                    {
                        s = "select @FWorkServerID,5,@Images" + i + System.Environment.NewLine;
                    }
                    else
                    {
                        s += "union all select @FWorkServerID,5,@Images" + i + System.Environment.NewLine;
                    }
                    sqlps.Add(new SqlParameter("@Images" + i, images[i]));
                }
                if (s != "")
                {
                    sqlps.Add(new SqlParameter("@FWorkServerID", FWorkServerID));

                    string sql2 = "insert into crm_WorkServiceImages(FWorkServiceID,FType,FUrl) " + s + "";
                    list.Add(new object[] { Guid.NewGuid(), sql2 }, sqlps.ToArray());
                }
            }


            // Clearing FCodeID makes this QR code unusable once the transaction commits.
            sql = "update crm_WorkServiceReq set FCodeID=null where FID=" + FWorkServerID;
            list.Add(new object[] { Guid.NewGuid(), sql }, null);

            // Opinions and RemainingProblems are joined and screened together. A rejection returns
            // before anything runs, so the queued statements are dropped.
            string t1 = (jo["Opinions"] == null ? "" : jo["Opinions"].ToString()) + (jo["RemainingProblems"] == null ? "" : jo["RemainingProblems"].ToString());
            if (t1 != "")
            {

                ApiResult result = this.TextSecCheck(t1);
                if (result.Code != "ok")
                {
                    return result.Result.ToString();
                }
            }

            // Returns whatever ExecuteSqlTranParas reports for the batch.
            return sqlHelper.ExecuteSqlTranParas(list);

        }

        /// <summary>
        /// 验证是否拥有此按钮权限
        /// </summary>
        public string IsHaveButtomPower(int FUserID, int FBillID, string BtnName)
        {
            string sql = "";
            // Same lookup as IsHave_WorkServer_BtnJurisdiction but for any FBillID, and with exact
            // name matching only: list "新增,打卡点维护" with BtnName "打卡点维护" returns OK.
            if (IsAdminRole(FUserID))
            {
                sql = "select FBtnID=STUFF((SELECT ','+FName FROM t_Tree where FType=9 and FParentID=" + FBillID + " FOR XML PATH('')), 1, 1, '')";
            }
            else
            {
                sql = @"
                    select STUFF((SELECT ','+tt.FBtnID FROM
                    (
                    select tt.FBtnID from t_RoleMenu tt
                    inner join (select tt.FID from t_RoleOrg tt left join t_RoleUser t1 on tt.FID=t1.FID where FUserID=" + FUserID + @")t1
                    on tt.FID=t1.FID where FBillID=" + FBillID + @" group by tt.FBillID,tt.FBtnID) tt
                    FOR XML PATH('')), 1, 1, '') FBtnID
                    ";
            }
            DataSet ds = sqlHelper.GetDataSet(sql);

            // The outer select always yields one row, so an empty grant list reaches the name
            // comparison as an empty string.
            if (ds.Tables[0].Rows.Count < 1)
            {
                return "无此按钮的点击权限！";
            }


            string FBtnID1 = ds.Tables[0].Rows[0][0].ToString();

            //判断是否多个返回
            if (FBtnID1.IndexOf(",") != -1)
            {
                string[] s = FBtnID1.Split(',');

                for (int i = 0; i < s.Length; i++)
                {
                    if (BtnName.Trim() == s[i].Trim())
                    {
                        return "OK";
                    }
                }

                return "无此按钮的点击权限！";
            }

            if (BtnName.Trim() == FBtnID1.Trim())
            {
                return "OK";
            }
            return "无此按钮的点击权限！";
        }


        /// <summary>
        /// 日志列表
        /// </summary>
        public DataSet OperationLogList(int FBillID, string ObjectID, int Page, int Limit)
        {
            Page--;
            string tj = "";
            // The bill type picks which table supplies the object name, and 63 joins work orders
            // and shows FServiceNo instead of FName. An unknown bill returns a DataSet with no
            // tables, so callers must not index Tables[0] unchecked.
            switch (FBillID)
            {
                case (int)EnumBillKey.CRM_Customer:
                    tj = @"    
                    left join crm_Customer t4 on t1.FObjID=t4.FID
                    ";
                    break;
                case (int)EnumBillKey.CRM_CustContact:
                    tj = @"    
                    left join crm_CustContact t4 on t1.FObjID=t4.FEntryID
                    ";
                    break;
                case (int)EnumBillKey.CRM_SaleLead:
                    tj = @"    
                    left join crm_SaleLead t4 on t1.FObjID=t4.FID
                    ";
                    break;
                case 63:
                    tj = @"    
                    left join crm_WorkServiceReq t4 on t1.FObjID=t4.FID
                    ";
                    break;
                default:
                    return new DataSet();
            }

            // A user without a head portrait gets the default image path. Rows are numbered newest
            // first, and the count table precedes the page, as in the other paged queries.
            string sql = @"
            if object_id('tempdb..#log') is not null Begin
            	drop table #log
            End 
            select ROW_NUMBER()over(order by t1.FDate desc) num,t2.FName FUserName,t3.FName FObjectType,t4." + (FBillID == 63 ? "FServiceNo" : "FName") + @" FObjectName,
            t1.FOperType,t1.FDate,isnull(FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrl
            into #log from crm_OperationLog t1
            left join t_User t2 on t1.FOperUserID=t2.FID 
            left join t_Tree t3 on t1.FBillID=t3.FBillID
            " + tj + @"
            left join crm_user t5 on t5.FID=t1.FOperUserID
            where t1.FObjID=@ObjectID and t1.FBillID=" + FBillID + @"
            select count(1) PageCount from #log
            --select ceiling(count(1)/cast(" + Limit + @" as decimal(10,2))) from #log
            select top " + Limit + @" * from #log where num>" + Page * Limit + @"
            drop table #log";

            // ObjectID is passed as a parameter, and a null becomes DBNull, which matches no rows.
            SqlParameter[] p = { new SqlParameter("@ObjectID", (object)ObjectID ?? DBNull.Value) };
            return sqlHelper.GetDataSet(sql, p);

        }


        /// <summary>
        /// 添加登录日志
        /// </summary>
        public void InsertLoginLog(int FUserID, string Data)
        {
            JObject jo = (JObject)JsonConvert.DeserializeObject(Data);
            try
            {
                // Reading a missing FEquipmentType throws; the catch then defaults it to
                // "android".
                jo["FEquipmentType"].ToString();
            }
            catch (Exception)
            {
                jo["FEquipmentType"] = "android";
            }
            string sql = @"
            insert into crm_LoginLog(FUserID,FTerminal,FIP,FDate,FAddress,FEquipmentType)
            values(@FUserID,@FTerminal,@FIP,@FDate,@FAddress,@FEquipmentType)
            ";

            // FTerminal, FIP and FAddress must be present in Data, or the insert is never reached.
            // FDate is the server's current time, not a client value.
            SqlParameter[] p = { new SqlParameter("@FUserID", FUserID),
                                 new SqlParameter("@FTerminal", jo["FTerminal"].ToString()),
                                 new SqlParameter("@FIP", jo["FIP"].ToString()),
                                 new SqlParameter("@FAddress", jo["FAddress"].ToString()),
                                 new SqlParameter("@FDate", System.DateTime.Now),
                                 new SqlParameter("@FEquipmentType", jo["FEquipmentType"].ToString())
                               };
            sqlHelper.ExecuteNonQuery(sql, p);
        }

        /// <summary>
        /// 登录日志列表
        /// </summary>
        public DataSet LoginLogList(int FUserID, int Page, int Limit)
        {
            // Page is 1-based. Rows are numbered by FDate descending, so page 1 holds the latest
            // logins.
            Page--;

            string sql = @"
            if object_id('tempdb..#log') is not null Begin
            	drop table #log
            End 
            select ROW_NUMBER()over(order by FDate desc) num,FDate,FTerminal,FAddress,FEquipmentType
            into #log from crm_LoginLog
            where FUserID=@FUserID
            select count(1) PageCount from #log
            --select ceiling(count(1)/cast(" + Limit + @" as decimal(10,2))) PageNum from #log
            select top " + Limit + @" * from #log where num>" + Page * Limit + @"
			drop table #log
            ";

            SqlParameter[] p = { new SqlParameter("@FUserID", FUserID) };
            return sqlHelper.GetDataSet(sql, p);
        }

        /// <summary>
        /// 获取组织架构列表（公司）
        /// </summary>
        public DataSet GetCompanyList() {
            // Returns two tables: top-level companies (FParentID 0) as id and name, and users who
            // are executive or technical directors somewhere, each paired with the company that
            // shares that department's FCreateOrgID.
            string sql = @"
            select FID id,FName [name] from crm_OrgStructure where FParentID=0

            select t1.FID,t1.FName,t4.FID FCompanyID,t4.FName FCompanyName from t_User t1
            left join crm_OrgStructureEntry t2 on t1.FID=t2.FUserID and (t2.FExeDirector=1 or t2.FTecDirector=1)
            left join crm_OrgStructure t3 on t3.FID=t2.FID
            inner join crm_OrgStructure t4 on t3.FCreateOrgID=t4.FCreateOrgID and t4.FParentID=0
            ";
            return sqlHelper.GetDataSet(sql);
        }

        /// <summary>
        /// 获取公司下用户管理列表
        /// </summary>
        public DataSet GetCompanyUserList(int Page,int Limit,string Search,int FCompany) {
            Page--;
            // Without a search term the filter is the always-true 1=1. Otherwise a single @Search
            // pattern, wrapped as %term%, is matched against the user fields and the biller name.
            string searchStr = " 1=1 ";
            Search = Search == null ? "" : Search.Trim();
            if (Search.Trim() != "")
            {
                searchStr = @" 
                (t1.FNumber like @Search or t1.FName like @Search or t1.FMobilePhone like @Search or t1.FEmail like @Search or t1.FBillerDate like @Search or t1.FDescription like @Search 
                or t1.FWeChatOpenKey like @Search or t2.FName like @Search or t4.FName like @Search) ";
            }
            string sql = @"
                   if object_id('tempdb..#table') is not null Begin " + System.Environment.NewLine + @" 
                   drop table #table " + System.Environment.NewLine + @" 
                   End " + System.Environment.NewLine;

            // Department and role names are gathered into comma-separated strings per user.
            // distinct removes the repeats that come from a user's several departments in the same
            // company.
            sql += @"
            select ROW_NUMBER()over(order by FID desc) num,tab.* into #table from
            (	
            	select distinct t1.FID,t1.FNumber,t1.FName,t1.FMobilePhone,t1.FEmail,t7.FName FCname,t2.FName FBillerName,t1.FBillerDate,t1.FDescription,
            	stuff((select ','+co.FName from crm_OrgStructure co left join crm_OrgStructure tog on co.FCreateOrgID=tog.FCreateOrgID and tog.FParentID=0 where exists(select FID from crm_OrgStructureEntry where FUserID=t1.FID and FID=co.FID) for xml path('')),1,1,'') FDepartmentName,
            	stuff((select ','+trs.FName from (select tr.FName from t_RoleUser tru left join t_Role tr on tru.FID=tr.FID where tru.FUserID=t1.FID) trs for xml path('')), 1, 1, '') FRoleName
            	from t_User t1 
            	left join t_user t2 on t1.FBillerID=t2.FID
            	left join t_User t4 on t4.FID = t1.FBillerID 
            	left join crm_OrgStructureEntry t5 on t5.FUserID=t1.FID
            	left join crm_OrgStructure t6 on t6.FID=t5.FID
            	left join crm_OrgStructure t7 on t7.FCreateOrgID=t6.FCreateOrgID and t7.FParentID=0
            	where t7.FID=@FCompany and " + searchStr + @"
            ) tab order by FID desc 
            ";

            // Limit -1 returns every row, using top 100 PERCENT with num > 0. Otherwise page 3
            // with Limit 20 returns rows 41 to 60.
            sql += @" select count(1) [count] from #table " + System.Environment.NewLine + @" 

            select top "+(Limit==-1?"100 PERCENT":Limit.ToString())+" * from #table tt where tt.num>" + (Limit == -1 ? 0 : Page * Limit) + @"";

            sql += @"drop table #table ";

            SqlParameter[] p = { new SqlParameter("@Search", "%" + Search + "%"), new SqlParameter("@FCompany", FCompany) };
            return sqlHelper.GetDataSet(sql,p);
        }
    }
}
