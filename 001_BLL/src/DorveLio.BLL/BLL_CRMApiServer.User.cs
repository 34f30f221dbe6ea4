/*
 * Serves the mobile user API: WeChat login and account binding, phone, password and avatar edits,
 * and work-circle posts with their images, attachments, comments, replies, likes, collections and
 * forwards. Most public methods wrap their outcome in an ApiResult and serialise it with
 * JsonHelper.ToJson, using Code "ok" for success and "showMessage" with a text for messages meant
 * for the user. UserLogin turns the WeChat code into an openid and either returns the account
 * already holding that openid or hands over to BindOpenID. BindOpenID checks the credentials
 * through VerifyVerificationCodeAsBll or VerifyAccount before moving the openid onto the matched
 * user. Database work goes through the shared sqlHelper, often as multi-statement T-SQL batches
 * whose last select carries the answer back.
 */
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Dysmsapi.Model.V20170525;
using DorveLio.Help;
using DorveLio.Module;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DorveLio.BLL
{
    public partial class BLL_CRMApiServer
    {
        /// <summary>
        /// 威纶通移动端-登录
        /// </summary>
        /// <param name="account">账户</param>
        /// <param name="pwd">密码</param>
        /// <returns></returns>
        public string UserLogin(string Code, string account, string pwd, string verify, string phone, string aliyunBizID, string isBind)
        {
            ApiResult result = new ApiResult();
            // The openid on the returned object decides every branch below, and the same object is
            // later handed to BindOpenID, so the code is exchanged only once per call.
            var wxinfo = CodeGetWxMessage(Code);//获取微信openID

            try
            {
                if (wxinfo.openid != null)
                {
                    // Any isBind other than the exact string "true" means a plain login attempt;
                    // "true" skips the lookup and goes straight to binding with the supplied
                    // credentials.
                    if (isBind != "true")
                    {
                        // The openid lookup runs only when no SMS code was sent; with a code,
                        // control falls through to BindOpenID even on a plain login.
                        if (verify == "" || verify == null)
                        {
                            //生成SQL
                            string sqlText = @"
select t1.FID,t1.FNumber,t1.FName,t1.FMobilePhone,t1.FEmail,FHeadPortraitUrl,FHometown,FPosition,t2.FPhone,FMySelfInfo,FExpertise 
from t_user t1 left join crm_User t2 on t1.FID=t2.FID
where t1.FBan=0 and t1.FWeChatOpenKey=@openid";
                            // Matches unbanned users (FBan=0) whose stored WeChat key equals the
                            // openid, left-joining the crm_User profile columns so users without a
                            // profile row still match.
                            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@openid", wxinfo.openid) };
                            //查询语句
                            System.Data.DataTable dt = sqlHelper.GetDataSet(sqlText, param, CommandType.Text).Tables[0];


                            // Any match counts as logged in and the whole table goes back; with no
                            // match the client is asked to bind an account first.
                            if (dt.Rows.Count > 0)
                            {
                                result.Code = "ok";
                                result.Result = dt; //返回账户信息
                            }
                            else//没找到记录
                            {
                                result.Code = "showMessage";
                                result.Result = "请绑定威纶通账号";
                            }
                            return JsonHelper.ToJson(result);
                        }

                    }

                    return BindOpenID(account, pwd, verify, phone, Code, aliyunBizID, wxinfo);
                }
                else
                {
                    result.Code = "showMessage";
                    result.Result = "用户信息获取失败";
                }
            }
            catch (Exception ex)
            {
                // The exception message is stored in Code rather than Result, so the caller
                // receives neither "ok" nor "showMessage".
                result.Code = ex.Message;
            }

            return JsonHelper.ToJson(result);
        }
        /// <summary>
        /// 绑定用户登录OpenID
        /// </summary>
        /// <param name="account">账号</param>
        /// <param name="verify">验证码</param>
        /// <param name="phone">手机号</param>
        /// <param name="Code">Code</param>
        /// <returns></returns>
        public string BindOpenID(string account, string pwd, string verify, string phone, string Code, string aliyunBizID, WxValidateUserResponse model)
        {
            ApiResult result = new ApiResult();
            try
            {
                string openid = model.openid;
                // With a null openid nothing is checked and an ApiResult with its default Code is
                // serialised.
                if (openid != null)
                {
                    DataSet ds = null;
                    // The literal string "null" counts as no code, as do null and empty; with a
                    // code the phone identifies the user, without one the account and password do.
                    if (verify != "null" && verify != null && verify != "")//验证码不为空
                    {
                        // result is replaced by the verifier's ApiResult; its "ok" Code is kept
                        // until the bind outcome overwrites it below.
                        result = VerifyVerificationCodeAsBll(aliyunBizID, phone, verify);
                        if (result.Code == "ok")
                        {
                            // pwd is passed as null on purpose, because that is what makes
                            // VerifyAccount use its phone-only query.
                            ds = VerifyAccount(null, phone, null, openid);//查询验证账户
                        }
                        else
                        {
                            result.Code = "showMessage";
                            result.Result = "验证码填写错误";
                            return JsonHelper.ToJson(result);
                        }
                    }
                    else
                    {
                        ds = VerifyAccount(account, null, pwd, openid);//查询验证账户
                    }

                    // No row yields the wrong-password message, also on the phone path where no
                    // password was checked.
                    if (ds.Tables[0].Rows.Count < 1)//判断账号密码是否输入正确
                    {
                        result.Code = "showMessage";
                        result.Result = "密码输入错误";
                        return JsonHelper.ToJson(result);
                    }
                    //绑定OpenID
                    string sql = "update t_User set FWeChatOpenKey=null where FWeChatOpenKey=@openid ;" +
                                 "update t_User set FWeChatOpenKey=@openid where FID=@FID";
                    // The batch first clears this openid from whichever users hold it, then sets
                    // it on the first matched row's FID, so after the batch the openid sits only
                    // on that user; if several users match the account text, Rows[0] wins.
                    SqlParameter[] param = new SqlParameter[] { new SqlParameter("@openid", openid),
                        new SqlParameter("@FID", ds.Tables[0].Rows[0]["FID"]) };

                    // Any positive affected-row count is treated as a successful bind, and the
                    // account rows from VerifyAccount are returned.
                    if (sqlHelper.ExecuteNonQuery(sql, param, CommandType.Text) > 0)
                    {
                        result.Code = "ok";
                        result.Result = ds.Tables[0]; //返回账户信息
                    }
                    else
                    {
                        result.Code = "showMessage";
                        result.Result = "绑定失败";
                    }

                }

            }
            catch
            {
                // The exception is discarded and only the code "error" reaches the client.
                result.Code = "error";
            }
            return JsonHelper.ToJson(result);
        }

        /// <summary>
        /// 验证账户
        /// </summary>
        /// <param name="account">账户</param>
        /// <param name="phone">手机号</param>
        /// <param name="pwd">密码</param>
        /// <param name="openid">用户OpenID</param>
        /// <returns></returns>
        public DataSet VerifyAccount(string account, string phone, string pwd, string openid)
        {
            string sql = string.Empty;
            SqlParameter[] param = null;
            // pwd alone picks the query: null selects the phone-only lookup, any other value, even
            // an empty string, selects the account-and-password lookup.
            if (pwd == null)
            {
                sql = @"
select t1.FID,t1.FNumber,t1.FName,t1.FMobilePhone,t1.FEmail,FHeadPortraitUrl,FHometown,FPosition,t2.FPhone,FMySelfInfo,FExpertise 
from t_user t1 left join crm_User t2 on t1.FID=t2.FID
where t1.FBan= 0 and t1.FMobilePhone=@FMobilePhone ";

                param = new SqlParameter[] { new SqlParameter("@FMobilePhone", phone)};
            }
            else
            {
                sql = @"
select t1.FID,t1.FNumber,t1.FName,t1.FMobilePhone,t1.FEmail,FHeadPortraitUrl,FHometown,FPosition,t2.FPhone,FMySelfInfo,FExpertise 
from t_user t1 left join crm_User t2 on t1.FID=t2.FID
where t1.FBan=0 and (t1.FMobilePhone=@account or t1.FEmail=@account or t1.FNumber=@account or t1.FName=@account) and t1.FPwd=@FPassWord 
";
                // One account value is compared against mobile, email, number and name at once;
                // the password goes through Security.DESEncrypt first, so FPwd is compared in that
                // encrypted form.
                param = new SqlParameter[] { new SqlParameter("@account", account), 
                    new SqlParameter("@FPassWord", Security.DESEncrypt(pwd)) };
            }
            // The raw DataSet is returned; callers read Tables[0] and treat zero rows as a failed
            // check.
            return sqlHelper.GetDataSet(sql, param, CommandType.Text);

        }

        /// <summary>
        /// 验证短信验证码方法 (调用dysms短信服务)
        /// </summary>
        /// <param name="BizID">短信回执ID</param>
        /// <param name="MobilePhone">手机号</param>
        /// <param name="verify">验证码</param>
        /// <returns></returns>
        public ApiResult VerifyVerificationCodeAsBll(string BizID, string MobilePhone, string Verify)
        {
            ApiResult result = new ApiResult();
            // The receipt id arrives encrypted and is decrypted before querySendDetails fetches
            // the sent message for that phone.
            QuerySendDetailsResponse model = querySendDetails(Security.DESDecrypt(BizID), MobilePhone);
            // Only the first send-detail entry is read; an empty list throws here, and the
            // exception reaches the caller's catch.
            string msg = model.SmsSendDetailDTOs[0].Content;//获取短信内容
            // A code stays valid five minutes after SendDate, compared with local DateTime.Now;
            // sent at 10:00:00, it is accepted until 10:05:00 and reported expired from 10:05:01.
            if (DateTime.Parse(model.SmsSendDetailDTOs[0].SendDate).AddMinutes(5) >= DateTime.Now)//判断时间
            {
                // The phone must equal the recorded PhoneNum, and the first run of six digits in
                // the SMS text must equal Verify; for a text containing 482913, only "482913"
                // passes.
                if (MobilePhone == model.SmsSendDetailDTOs[0].PhoneNum && System.Text.RegularExpressions.Regex.Match(msg, @"\d{6}").Value == Verify)
                {
                    result.Code = "ok";
                }
                else
                {
                    result.Code = "showMessage";
                    result.Result = "验证码填写错误";
                }
            }
            else
            {
                result.Code = "showMessage";
                result.Result = "验证码已过期";
            }
            return result;
        }
        /// <summary>
        /// 绑定手机时的验证方式
        /// </summary>
        /// <param name="FID">FID</param>
        /// <param name="verify"></param>
        /// <param name="phone"></param>
        /// <param name="aliyunBizID"></param>
        /// <returns></returns>
        public string BindingInfoVerify(string FID, string verify, string phone, string aliyunBizID)
        {
            ApiResult result = new ApiResult();
            try
            {
                // Same rule as in BindOpenID: null, empty and the literal "null" all count as no
                // code.
                if (verify != "null" && verify != null && verify != "")//验证码不为空
                {
                    //验证验证码
                    result = VerifyVerificationCodeAsBll(aliyunBizID, phone, verify);
                    if (result.Code == "ok")
                    {
                        // Code stays "ok" from the verifier even when no row was updated; only the
                        // Result text tells success from failure. A non-numeric FID throws in
                        // Convert.ToInt32 and ends in the catch as "error".
                        result.Result = BindingInfo(Convert.ToInt32(FID), phone) > 0 ? "操作成功" : "操作失败";
                    }
                    else
                    {
                        result.Code = "showMessage";
                        result.Result = "验证码填写错误";
                    }
                }
                else
                {
                    result.Code = "showMessage";
                    result.Result = "数据传输异常";
                }

            }
            catch
            {
                // The exception is discarded and only "error" is returned.
                result.Code = "error";
            }
            return JsonHelper.ToJson(result);
        }
        /// <summary>
        /// 绑定手机
        /// </summary>
        /// <param name="FID">用户ID</param>
        /// <param name="Phone">绑定手机号</param>
        /// <returns></returns>
        public int BindingInfo(int FID, string Phone)
        {

            string sql = "update t_User set FMobilePhone=@Phone where FID=@FID  ";
            // An empty Phone is written as DBNull, clearing the column; the return value is the
            // affected row count, 0 when FID matches no user.
            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@Phone", Phone == "" ? System.DBNull.Value : (Object)Phone),
                    new SqlParameter("@FID", FID)};
            return sqlHelper.ExecuteNonQuery(sql, param, CommandType.Text);
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="FID">用户ID</param>
        /// <param name="pwd">新密码</param>
        /// <param name="OldPwd">旧密码</param>
        /// <returns></returns>
        public string UpdateUserPwd(string FID, string pwd, string OldPwd)
        {
            // The batch updates only when the old password matches, then re-selects with the new
            // password to confirm, returning one of three texts: success, failure, or wrong old
            // password.
            string sql = @"
if((select count(1) from t_user where FID=@ID and FPwd=@OldPwd)>0)
    begin    
        update t_User set FPwd=@Pwd where FID=@ID and FPwd=@OldPwd  
        if((select count(1) from t_user where FID=@ID and FPwd=@Pwd)>0)
            select '操作成功'
        else
            select '操作失败'
    end
else
    select '旧密码输入错误'
";
            // Empty strings become DBNull; since FPwd=NULL is never true in SQL, an empty old
            // password always yields the wrong-old-password text.
            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@Pwd", pwd == "" ? System.DBNull.Value : (Object)Security.DESEncrypt(pwd)),
                new SqlParameter("@OldPwd", OldPwd == "" ? System.DBNull.Value : (Object)Security.DESEncrypt(OldPwd)),
                new SqlParameter("@ID", FID) };
            try
            {
                // Code is "ok" for all three outcomes, so the client must read the Result text to
                // learn what happened.
                return JsonHelper.ToJson(new ApiResult { Code = "ok", Result = sqlHelper.GetDataSet(sql, param, CommandType.Text).Tables[0].Rows[0][0].ToString() });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult { Code = "showMessage", Result = ex.Message });
            }
        }
        /// <summary>
        /// 修改用户头像
        /// </summary>
        /// <param name="FID">UerID</param>
        /// <param name="Url">访问地址</param>
        /// <returns></returns>
        public string UpdateUserPicture(int FID, string Url)
        {
            // Updates crm_User when a row for FID exists and inserts one otherwise, then confirms
            // the stored URL with a second select.
            string sql = @"
if((select COUNT(1) from crm_User where FID=@FID)>0)
begin
	update crm_User set FHeadPortraitUrl=@Url where FID=@FID
    if((select COUNT(1) from crm_User where FID=@FID and FHeadPortraitUrl=@Url)>0)
        select '保存成功'
    else
        select '保存失败'
end
else
begin
	insert into crm_User(FID,FHeadPortraitUrl) values(@FID,@Url)
    if((select COUNT(1) from crm_User where FID=@FID and FHeadPortraitUrl=@Url)>0)
        select '保存成功'
    else
        select '保存失败'
end
";
            // An empty Url is written as DBNull, but the confirming FHeadPortraitUrl=@Url
            // comparison is then never true, so clearing the avatar reports the save-failed text
            // even though the write ran.
            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@Url", Url == "" ? System.DBNull.Value : (Object)Url),
                new SqlParameter("@FID", FID)};
            try
            {
                return JsonHelper.ToJson(new ApiResult { Code = "ok", Result = sqlHelper.GetDataSet(sql, param, CommandType.Text).Tables[0].Rows[0][0].ToString() });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult { Code = "showMessage", Result = ex.Message });
            } 
        }


        /// <summary>
        /// 显示头像
        /// </summary>
        /// <param name="FID">用户ID</param>
        /// <returns></returns>
        public string GetUserPicture(string FID)
        {
            string sql = "select FHeadPortraitUrl from crm_User where FID=@FID  ";
            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@FID", FID) };
            try
            {
                // The whole DataSet is returned; a user without a crm_User row gets an empty table
                // rather than an error.
                return JsonHelper.ToJson(new ApiResult { Code = "ok", Result = sqlHelper.GetDataSet(sql, param, CommandType.Text) });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult { Code = "showMessage", Result = ex.Message });
            }
        }

        /// <summary>
        /// 显示账户安全信息
        /// </summary>
        /// <param name="FID">用户ID</param>
        /// <returns></returns>
        public string GetUserSecurityInfo(string FID)
        {
            // Only the phone and email are exposed for the security page.
            string sql = "select FMobilePhone,FEmail from t_User where FID=@FID  ";
            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@FID", FID) };
            try
            {
                return JsonHelper.ToJson(new ApiResult { Code = "ok", Result = sqlHelper.GetDataSet(sql, param, CommandType.Text) });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult { Code = "showMessage", Result = ex.Message });
            }
        }


        /// <summary>
        /// 组建工作圈集合
        /// ver 1.0
        /// </summary>
        /// <param name="ds">工作圈数据集</param>
        /// <returns></returns>
        public string AssembleWorkCircle(DataSet ds)
        {
            //本级工作圈集合
            IList<crm_WorkCircle> workCircles = DataSetToListHelpr.DataSetToIList<crm_WorkCircle>(ds, 0);
            //所有附件集合
            IList<crm_EnclosurePath> Enclosures = DataSetToListHelpr.DataSetToIList<crm_EnclosurePath>(ds, 2);
            //所有图片集合
            IList<crm_ImagePath> ImageAll = DataSetToListHelpr.DataSetToIList<crm_ImagePath>(ds, 3);
            // Uses table 0 for posts, table 2 for attachments and table 3 for images; table 1 is
            // not read here. Each image is tested against both the post's own FID and its
            // FForwardID, so if post 7 forwards post 3, an image of post 3 lands in post 7's
            // ForwardImagePaths.
            for (int i = 0; i < workCircles.Count; i++)
            {
                // The lists are created for every post before matching, so a post without images
                // still serialises empty lists rather than nulls.
                workCircles[i].ImagePaths = new List<crm_ImagePath>();
                workCircles[i].ForwardImagePaths = new List<crm_ImagePath>();
                for (int l = 0; l < ImageAll.Count; l++)
                {
                    if (ImageAll[l].FWorkCircleID == workCircles[i].FID)
                    {
                        workCircles[i].ImagePaths.Add(ImageAll[l]);
                    }
                    if (ImageAll[l].FWorkCircleID == workCircles[i].FForwardID)
                    {
                        workCircles[i].ForwardImagePaths.Add(ImageAll[l]);
                    }
                }
                workCircles[i].EnclosurePaths = new List<crm_EnclosurePath>();
                workCircles[i].ForwardEnclosurePaths = new List<crm_EnclosurePath>();
                // Attachments follow the same two-way rule as images: own FID into EnclosurePaths,
                // the forwarded post's id into ForwardEnclosurePaths.
                for (int e = 0; e < Enclosures.Count; e++)
                {
                    if (Enclosures[e].FWorkCircleID == workCircles[i].FID)
                    {
                        workCircles[i].EnclosurePaths.Add(Enclosures[e]);
                    }
                    if (Enclosures[e].FWorkCircleID == workCircles[i].FForwardID)
                    {
                        workCircles[i].ForwardEnclosurePaths.Add(Enclosures[e]);
                    }
                }
            }
            return JsonHelper.ToJson(workCircles);
        }

        /// <summary>
        /// 根据工作圈ID拼接该工作圈下的点赞、回复评论、附件
        /// ver 1.1
        /// </summary>
        /// <param name="ds">工作圈数据集</param>
        /// <returns></returns>
        public string AssembleAllWorkCircle(DataSet ds)
        {
            //所有工作圈集合
            IList<crm_WorkCircle> workCircles = DataSetToListHelpr.DataSetToIList<crm_WorkCircle>(ds, 0);
            //所有评论集合
            IList<crm_WorkCircleComment> Comments = DataSetToListHelpr.DataSetToIList<crm_WorkCircleComment>(ds, 1);
            //所有附件集合
            IList<crm_EnclosurePath> Enclosures = DataSetToListHelpr.DataSetToIList<crm_EnclosurePath>(ds, 2);
            //所有图片集合
            IList<crm_ImagePath> ImageAll = DataSetToListHelpr.DataSetToIList<crm_ImagePath>(ds, 3);
            //所有回复集合
            IList<crm_WorkCircleComment> Reply = DataSetToListHelpr.DataSetToIList<crm_WorkCircleComment>(ds, 4);
            //所有点赞集合
            IList<crm_Like> Likes = DataSetToListHelpr.DataSetToIList<crm_Like>(ds, 5);
            // Replies from table 4 are attached to comments by FReplyID first, so the comment
            // objects added to posts in the next loop already carry their replies.
            for (int i = 0; i < Comments.Count; i++)
            {
                Comments[i].Reply= new List<crm_WorkCircleComment>();
                for (int q = 0; q < Reply.Count; q++)
                {
                    if (Reply[q].FReplyID == Comments[i].FID) {
                        Comments[i].Reply.Add(Reply[q]);
                    }
                }
            }
            // Each post collects the comments from table 1 whose FWorkCircleID equals its FID; one
            // comment object can be shared only by posts with the same FID.
            for (int i = 0; i < workCircles.Count; i++)
            {
                workCircles[i].Comment = new List<crm_WorkCircleComment>();
                for (int j = 0; j < Comments.Count; j++)
                {
                    if (workCircles[i].FID == Comments[j].FWorkCircleID)
                    {
                        workCircles[i].Comment.Add(Comments[j]);
                    }
                }
                workCircles[i].ImagePaths = new List<crm_ImagePath>();
                workCircles[i].ForwardImagePaths = new List<crm_ImagePath>();
                // The image and attachment matching repeats AssembleWorkCircle's rule of own FID
                // versus FForwardID.
                for (int l = 0; l < ImageAll.Count; l++)
                {
                    if (ImageAll[l].FWorkCircleID == workCircles[i].FID)
                    {
                        workCircles[i].ImagePaths.Add(ImageAll[l]);
                    }
                    if (ImageAll[l].FWorkCircleID == workCircles[i].FForwardID)
                    {
                        workCircles[i].ForwardImagePaths.Add(ImageAll[l]);
                    }
                }
                workCircles[i].EnclosurePaths = new List<crm_EnclosurePath>();
                workCircles[i].ForwardEnclosurePaths = new List<crm_EnclosurePath>();
                for (int e = 0; e < Enclosures.Count; e++)
                {
                    if (Enclosures[e].FWorkCircleID == workCircles[i].FID)
                    {
                        workCircles[i].EnclosurePaths.Add(Enclosures[e]);
                    }
                    if (Enclosures[e].FWorkCircleID == workCircles[i].FForwardID)
                    {
                        workCircles[i].ForwardEnclosurePaths.Add(Enclosures[e]);
                    }
                }
                // Likes are matched only on the post's own FID, so a forward does not show the
                // likes of the post it forwards.
                workCircles[i].Likes = new List<crm_Like>();
                for (int r = 0; r < Likes.Count; r++)
                {
                    if (Likes[r].FWorkCircleID == workCircles[i].FID)
                    {
                        workCircles[i].Likes.Add(Likes[r]);
                    }
                }

            }

            return JsonHelper.ToJson(workCircles);
        }
        /// <summary>
        /// 收藏
        /// </summary>
        /// <param name="FWorkCircleID">工作圈ID</param>
        /// <param name="FUserID">用户ID</param>
        /// <returns></returns>
        public string Collection(int FWorkCircleID, int FUserID)
        {
            // Works as a toggle: inserts the collection row when none exists and deletes it
            // otherwise, then returns the remaining count, 1 after collecting and 0 after
            // uncollecting when no duplicates exist.
            string sql = @"
if((select count(1) from crm_Collection where FWorkCircleID=@FWorkCircleID and FUserID=@FUserID)<1) 
	insert into crm_Collection(FWorkCircleID,FUserID,FDate) values(@FWorkCircleID,@FUserID,@time) 
else 
	delete from crm_Collection where FWorkCircleID=@FWorkCircleID and FUserID=@FUserID 
(select count(1) [count] from crm_Collection where FWorkCircleID=@FWorkCircleID and FUserID=@FUserID) 
";
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@FWorkCircleID", FWorkCircleID),
                new SqlParameter("@FUserID", FUserID),
                new SqlParameter("@time", DateTime.Now),
            };
           
            // There is no try here, so database errors propagate to the caller instead of becoming
            // a showMessage result.
            return JsonHelper.ToJson(new ApiResult { Code = "ok", Result = sqlHelper.GetDataSet(sql, param, CommandType.Text).Tables[0].Rows[0]["count"] });
            
        }

        /// <summary>
        /// 转发
        /// </summary>
        /// <param name="Cont">内容</param>
        /// <param name="FShowObject">显示对象</param>
        /// <param name="FUserID">转发人</param>
        /// <param name="FID">转发ID</param>
        /// <param name="AtUserID">提醒人ID</param>
        /// <returns></returns>
        public string Forward(string Cont, string FShowObject, string FUserID, string FID, string AtUserID, int OpenType = 0)
        {
            // Each key is a new object array holding a Guid and the statement text, so every key
            // is distinct; each entry pairs a follow-up statement with its own parameters for
            // ActionSaveData, next to the main insert, which marks the new post as a forward
            // (FIsForward 1, FForwardID = FID) and ends with SCOPE_IDENTITY.
            Dictionary<object[], SqlParameter[]> lists = new Dictionary<object[], SqlParameter[]>();

            //新增一条数据到微信记录表
            string sql = @"
                insert into crm_WorkCircle(FUserID,FContent,FShowObject,FDateTime,FLikeNum,FForwardNum,FIsForward,FForwardID,FFromPort,FOpenType) 
                values(@FUserID,@Content,0,@Time,0,0,1,@FForwardID,'微信小程序',@FOpenType) ;
                SELECT SCOPE_IDENTITY(); " + Environment.NewLine;
            //参数挂载
            SqlParameter[] prarms = new SqlParameter[] {    new SqlParameter("@FUserID", FUserID),
                                                            new SqlParameter("@Content", Cont),
                                                            new SqlParameter("@Time", DateTime.Now),
                                                            new SqlParameter("@FForwardID", FID),
                                                            new SqlParameter("@FOpenType", OpenType)/*转发目标 0局部视图 1全局视图*/
                                                        };
            

            // An empty AtUserID skips the mention messages; the forward count is still increased.
            if (AtUserID.Length > 0)
            {
                string s1 = "";
                List<SqlParameter> s1prarms = new List<SqlParameter>();
                // For AtUserID "5,9" this builds "select @str0,{0},@Time,'false','@'" followed by
                // "union all select @str1,...", with @str0=5 and @str1=9, giving one '@' message
                // row per mentioned user.
                string[] AtUserIDs = AtUserID.Split(',');
                for (int i = 0; i < AtUserIDs.Length; i++)
                {
                    if (s1 == "")
                    {
                        // The {0} placeholder stands in the FWorkCircleID position; it is not
                        // formatted here and reaches ActionSaveData as part of the statement text.
                        s1 = "select @str" + i + ",{0},@Time,'false','@'" + Environment.NewLine;
                    }
                    else
                    {
                        s1 += "union all select @str" + i + ",{0},@Time,'false','@'" + Environment.NewLine;
                    }
                    s1prarms.Add(new SqlParameter("@str" + i, AtUserIDs[i]));
                }
                //增加日期参数
                s1prarms.Add(new SqlParameter("@Time", DateTime.Now));
                //提醒消息
                if (s1 != "")
                {
                    string s2 = "insert into crm_Message(FUserID,FWorkCircleID,FDateTime,FIsRead,FMessageType) " + s1;
                    // Registered only when at least one id was split out; the parameters include
                    // their own @Time because each follow-up statement gets a separate array.
                    lists.Add(new object[] { Guid.NewGuid(), s2 }, s1prarms.ToArray());
                }
               
            }
            //转发数加1
            lists.Add(new object[] { Guid.NewGuid(), "update crm_WorkCircle set FForwardNum=FForwardNum+1 where FID=@FForwardID" }, new[] { new SqlParameter("@FForwardID", FID) });
            try
            {
                // The value from ActionSaveData is converted to an int, and any positive number
                // counts as success.
                return JsonHelper.ToJson(new ApiResult { Code = Convert.ToInt32(sqlHelper.ActionSaveData(sql, prarms, lists)) > 0 ? "ok" : "fail" });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult { Code = "showMessage", Result = ex.Message });
            }
        }
        /// <summary>
        /// 点赞
        /// </summary>
        /// <param name="FUserID">用户ID</param>
        /// <param name="FID">工作圈ID</param>
        /// <returns></returns>
        public string Fabulous(string FUserID, string FID)
        {
            ApiResult result = new ApiResult();
            try
            {
                //取消点赞
                string sqlFirst = "select count(1) from crm_Like where FWorkCircleID=@FID and FUserID=@FUserID";
                //参数挂载
                SqlParameter[] prarms = new SqlParameter[] { new SqlParameter("@FID", FID), new SqlParameter("@FUserID",FUserID) };
                // Checks for an existing like by this user on this post to decide between unliking
                // and liking.
                if (sqlHelper.ExecuteScalar(sqlFirst, prarms) > 0)//取消点赞
                {
                    // Unlike path: removes the like, decrements FLikeNum, removes the matching
                    // like message, and returns 'del' with the recounted number of likes.
                    sqlFirst = @"
delete from crm_Like where FWorkCircleID=@FID and FUserID=@FUserID 
update crm_WorkCircle set FLikeNum=FLikeNum-1 where FID=@FID 
delete from crm_Message where FUserID=@FUserID and FWorkCircleID=@FID and FMessageType='点赞'
select 'del' FType,COUNT(1) FLikeNum from crm_Like where FWorkCircleID=@FID 
";
                }
                else//没点赞
                {   
                    // Like path: inserts the like, increments FLikeNum, adds a like message, and
                    // returns 'add' with the recounted number of likes.
                    sqlFirst = @"
insert into crm_Like(FWorkCircleID,FUserID) values(@FID,@FUserID)
update crm_WorkCircle set FLikeNum=FLikeNum+1 where FID=@FID 
insert into crm_Message(FUserID,FWorkCircleID,FDateTime,FIsRead,FMessageType) values(@FUserID,@FID,'" + DateTime.Now + @"','0','点赞') 
select 'add' FType,COUNT(1) FLikeNum from crm_Like where FWorkCircleID=@FID 
";
                }
                // New SqlParameter objects are made for the second command, because ADO.NET
                // refuses a parameter still held by another command's collection.
                prarms = new SqlParameter[] {   new SqlParameter("@FID", FID),
                    new SqlParameter("@FUserID",FUserID) };
                result.Code = "ok";
                result.Result = sqlHelper.GetDataSet(sqlFirst, prarms, CommandType.Text).Tables[0];

            }
            catch
            {
                // Failures also return Code "ok", with the string "null" as Result, so the client
                // can only tell them apart by Result.
                result.Code = "ok";
                result.Result = "null";
            }
            return JsonHelper.ToJson(result);
        }
        /// <summary>
        /// 评论
        /// </summary>
        /// <param name="FWorkCircleID">工作圈ID</param>
        /// <param name="FUserID">发送评论人ID</param>
        /// <param name="Content">评论内容</param>
        /// <returns></returns>
        public string Comment(int FWorkCircleID, int FUserID, string Content, int FReplyID, int FReplyUserID,string CommentType)
        {
            
            string sql = string.Empty;
            ApiResult result = new ApiResult();
            // CommentType must be exactly "回复" (reply) or "评论" (comment); any other value returns
            // a parameter-error message without touching the database.
            if (CommentType == "回复")
            {
                sql = "insert into crm_WorkCircleComment(FWorkCircleID,FUserID,FContent,FDateTime,FReplyID,FReplyUserID,FFromPort) values(@FWorkCircleID,@FUserID,@Content,@Time,@FReplyID,@FReplyUserID,'微信小程序') " + Environment.NewLine;
            }
            else if (CommentType == "评论")
            { 
                // A top-level comment stores null FReplyID and FReplyUserID, even though those
                // parameters are still supplied below.
                sql = "insert into crm_WorkCircleComment(FWorkCircleID,FUserID,FContent,FDateTime,FReplyID,FReplyUserID,FFromPort) values(@FWorkCircleID,@FUserID,@Content,@Time,null,null,'微信小程序') " + Environment.NewLine;
            }
            else {
                result.Code = "showMessage";
                result.Result = "参数异常";
                return JsonHelper.ToJson(result);
            }
            // Both kinds also insert a message row of type '回复' with the commenter as FUserID, in
            // the same batch.
            sql += "insert into crm_Message(FUserID,FWorkCircleID,FDateTime,FIsRead,FMessageType) values(@FUserID,@FWorkCircleID,@Time,'0','回复') ";
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@FWorkCircleID", FWorkCircleID),
                new SqlParameter("@FUserID", FUserID),
                new SqlParameter("@Content", (Object)Content ?? ""),
                new SqlParameter("@Time", DateTime.Now),
                new SqlParameter("@FReplyID", FReplyID),
                new SqlParameter("@FReplyUserID", FReplyUserID) };

            // Result carries the affected-row count reported by sqlHelper for the batch, not the
            // new comment's id.
            result.Result = sqlHelper.ExecuteNonQuery(sql, param, CommandType.Text);
            result.Code = "ok";
            return JsonHelper.ToJson(result);
        }
        /// <summary>
        /// 获取用户基本信息
        /// </summary>
        /// <param name="FUserID">查询UserID</param>
        /// <param name="LoginUser">当前登录人Login</param>
        /// <returns></returns>
        public string GetUserInfo(string FUserID,string LoginUser)
        {
            try
            {
                // FUserID must parse to a non-zero int: "0" gives the data-error message and a
                // non-numeric value gives the parameter-error message.
                if (Convert.ToInt32(FUserID) == 0)
                {
                    return JsonHelper.ToJson(new ApiResult { Code = "showMessage", Result = "数据异常" });
                }
            }
            catch
            {
                return JsonHelper.ToJson(new ApiResult { Code = "showMessage", Result = "参数传输错误" });
            }
            // FDepartment joins, with commas, the root organisation name (FParentID=0 under the
            // same FCreateOrgID) prefixed to each organisation the user belongs to; STUFF removes
            // the leading comma. FollowUser is the login user's id when a matching crm_Follow row
            // exists, otherwise 0.
            string sql = @"
select  t1.FID,t1.FNumber,t1.FName,
stuff((select ','+tog.FName+co.FName from crm_OrgStructure co left join crm_OrgStructure tog on co.FCreateOrgID=tog.FCreateOrgID and tog.FParentID=0 where exists(select FID from crm_OrgStructureEntry where FUserID=t1.FID and FID=co.FID) for xml path('')),1,1,'') FDepartment
,t1.FMobilePhone,t1.FEmail,t2.FSex,t2.FHeadPortraitUrl,t2.FHometown,t2.FPosition,t2.FBirthday,t2.FEntryDate,t2.FPhone,t2.FMySelfInfo,t2.FExpertise,ISNULL(tf.FUserID,0) FollowUser
from t_user t1 left join crm_User t2 on t1.FID=t2.FID
left join t_Emp t3 on t1.FEmpID=t3.FID 
left join crm_Follow tf on @LoginUser =tf.FUserID and tf.FollowUserID=t1.FID 
where t1.FID=@FUserID 
";
            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@FUserID", FUserID), new SqlParameter("@LoginUser", LoginUser) };
            return JsonHelper.ToJson(new ApiResult { Code = "ok",Result=sqlHelper.GetDataSet(sql, param, CommandType.Text) });
        }

        public string GetSexSelectData()
        {
            string sql2 = @"
select FID id,FName [name] from t_Sex order by FID --性别
";
            // No parameters are needed, so null is passed for the parameter array.
            DataSet ds2 = sqlHelper.GetDataSet(sql2, null, CommandType.Text);
            string resjson = "";
            
            resjson += "\"sex\":" + JsonHelper.ToJson(ds2.Tables[0]);
            // The JSON text is assembled by hand as {"sex":[...]} and then serialised again inside
            // ApiResult, so Result reaches the client as a string that holds JSON.
            resjson = "{" + resjson + "}";
            return JsonHelper.ToJson(new ApiResult { Code = "ok", Result = resjson });
        }


    }
}
