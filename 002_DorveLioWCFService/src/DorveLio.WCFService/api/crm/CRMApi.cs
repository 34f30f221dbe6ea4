/*
 * Exposes the CRM service operations as a thin facade. Nearly every public method forwards its
 * arguments to one of two business objects held in fields. Results from `bll` are returned exactly
 * as that object produced them. Results from `_public` are mostly wrapped here in an ApiResult
 * envelope: Code is "ok", or "showMessage" when the business call answers anything other than an
 * agreed success marker such as the exact string "OK". The two image upload methods are the only
 * ones with real logic. They run a content check, split a raw multipart request body by hand, and
 * write the image under a year/month folder before returning its URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Web.Hosting;

using DorveLio.Module;
using DorveLio.BLL;
using DorveLio.Help;
using System.ServiceModel;
 


namespace DorveLio.WCFService.api.crm
{ 
  /// <summary>
  /// Implements ICRMApi. Each instance creates its own pair of business objects in field
  /// initializers, and the only static member is the image-extension helper near the file section.
  /// </summary>
  public class CRMApi : ICRMApi
    {
        /// <summary>
        /// Business object whose return strings are handed back to the client as they are, without
        /// the ApiResult envelope this class adds around the other object's results.
        /// </summary>
        BLL_CRMApiServer bll = new BLL_CRMApiServer();
        /// <summary>
        /// Second business object. This class wraps most of its results in an ApiResult. Several of
        /// its methods return a data set or another object that is serialized with JsonHelper
        /// before or during wrapping.
        /// </summary>
        BLL_CRMPublic _public = new BLL_CRMPublic();
        #region 通用接口
        /// <summary>
        /// 测试微信服务接口
        /// </summary>
        public string Test()
        {
            // Fixed reply with no business call. A caller can use it to confirm that the endpoint
            // answers at all.
            return "测试";
        }
        #endregion

        #region 登录类接口

        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="Code">微信登录Code</param> 
        /// <returns></returns>
        public string UserLogin(string Code, string account, string pwd,string verify,string phone,string aliyunBizID,string isBind)
        {          
            // All seven login inputs are forwarded unchanged. This method does not decide which of
            // them a given login path needs, and makes no check or conversion of its own.
            return bll.UserLogin(Code, account, pwd, verify, phone, aliyunBizID, isBind);  
        }

        /// <summary>
        /// 绑定手机验证
        /// </summary>
        /// <param name="FID">表ID</param>
        /// <param name="verify">短信验证码</param>
        /// <param name="phone">手机号码</param>
        /// <param name="aliyunBizID">提交了短信请求后返回的回执ID</param>
        /// <returns></returns>
        public string BindingInfoVerify(string FID, string verify,string phone, string aliyunBizID)//短信验证码后  再进行更新以及首次绑定保存
        {
            // The code, phone number and receipt ID are forwarded together so the business layer
            // can match them. No format check on the phone number or the code happens here.
            return bll.BindingInfoVerify(FID, verify, phone, aliyunBizID);
        }

        /// <summary>
        /// 用户修改密码
        /// </summary>
        /// <param name="FID">用户ID</param>
        /// <param name="pwd">新密码</param>
        /// <param name="OldPwd">旧密码</param>
        /// <returns></returns>
        public string UpdateUserPwd(string FID, string pwd, string OldPwd)
        {          
            // Both passwords are forwarded as given. This method checks neither their length nor
            // their content.
            return bll.UpdateUserPwd(FID, pwd, OldPwd); 
        }

        /// <summary>
        /// 用户更新头像
        /// </summary>
        /// <param name="FID">用户ID</param>
        /// <param name="Url">头像Url</param>
        /// <returns></returns>
        public string UpdateUserPicture(int FID, string Url)
        {
            // FID is an int in this method but a string in GetUserPicture below. The URL is
            // forwarded without checking that it points at a file produced by the upload methods.
            return bll.UpdateUserPicture(FID, Url);
        }

        /// <summary>
        /// 获取Mobile用户头像
        /// </summary>
        /// <param name="FID">用户ID</param>
        /// <returns></returns>
        public string GetUserPicture(string FID)
        {
            // Returned string comes straight from the business layer, with no envelope added in
            // this method.
            return bll.GetUserPicture(FID);
        }

        /// <summary>
        /// 安全中心基础信息
        /// </summary>
        /// <param name="FID"></param>
        /// <returns></returns>
        public string GetUserSecurityInfo(string FID)
        {
            // Pass-through. FID is a string here and is not converted or validated in this method.
            return bll.GetUserSecurityInfo(FID); 
        } 

        #endregion

        #region 动态相关接口
        /// <summary>
        /// 查询动态列表
        /// </summary> 
        /// <param name="page">页码</param>
        /// <param name="FUserID">用户ID</param>
        /// <param name="QueryType">查询类型（首页、动态、朋友圈）</param>      
        /// <param name="ThirdManID">当前查看朋友圈的用户ID，如果不为空则查询此用户朋友圈信息</param>
        /// <param name="FID">搜索某一ID</param>
        /// <param name="Search">搜索关键字模糊搜索</param>
        /// <param name="FType">动态筛选类型，0，全部，1，拜访记录，2，撰写类型</param>
        /// <param name="FVisitType">访问类型，0，全部，1，客户，2，联系人，3，自定义</param>
        /// <param name="FvisitObject">对应拜访类型，如果选撰写，则客户,联系人，自定义的ID</param>
        /// <returns>List<DorveLio.Module.query_WorkCircle> </returns>
        public string GetDynamicList(int pageIndex, int FUserID, string QueryType, int ThirdManID = 0, int FVisitType = 0, int FvisitObject = 0,
            string Search = null, int FType = 0, int FID = 0)
        {
            // Both branches run the same QueryDynamic call with a fixed page size of 20. FID only
            // chooses the assembler: 0 sends the rows through AssembleWorkCircle, and any other
            // value uses AssembleAllWorkCircle. For example, pageIndex 2 with FID 0 requests the
            // second page of 20 and builds it with AssembleWorkCircle.
            string result = FID == 0 ? bll.AssembleWorkCircle(_public.QueryDynamic(FUserID, pageIndex, QueryType, ThirdManID, FID, Search, FType, FVisitType, FvisitObject, 20))
                : bll.AssembleAllWorkCircle(_public.QueryDynamic(FUserID, pageIndex, QueryType, ThirdManID, FID, Search, FType, FVisitType, FvisitObject, 20));
            // Code is always "ok" here. An empty or failed query shows up only in the content of
            // Result, which is the assembled string nested inside this envelope.
            return  DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = result
            });
        }

        /// <summary>
        /// 跟进记录
        /// </summary>
        /// <param name="Page">页码</param>
        /// <param name="FUserID">用户ID</param>
        /// <param name="ID">对应ID</param>
        /// <param name="Type">对应类型</param>
        /// <returns></returns>
        public string FollowUpRecord(int Page, string FUserID, string ID, string Type)
        {
            // All four arguments are forwarded; Page is the only one typed as a number here.
            return bll.FollowUpRecord(Page, FUserID, ID, Type);
        }

        /// <summary>
        /// 查询单条动态信息
        /// </summary>
        /// <param name="FWorkCircleID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public string QueryOneWorkCircle(int FWorkCircleID, int FUserID)
        {
            // Pass-through. The returned string comes directly from the business layer, with no
            // envelope added here.
            return bll.QueryOneWorkCircle(FWorkCircleID, FUserID);
        }

        /// <summary>
        /// 撰写动态
        /// </summary>
        /// <param name="Cont">撰写内容</param>
        /// <param name="UrlStr">拼接好的地址</param>   
        /// <param name="FLongitude">经度</param>
        /// <param name="FLatitude">纬度</param>
        /// <param name="choiceAddressTitle">选择的Title</param>
        /// <param name="FShowObject">谁可以看</param>
        /// <param name="FUserID">发动态的人</param>
        /// <param name="AtUserID">@谁看</param> 
        /// <param name="OpenType">查看类型</param>
        /// <param name="FType">动态类型</param>
        /// <param name="FVisitType">访问类型，0，全部，1，客户，2，联系人，3，自定义</param>
        /// <param name="FvisitObject">对应拜访类型，如果选撰写，则客户,联系人，自定义的ID</param> 
        /// <returns></returns>
        public string WriteDynamic(string Cont, string UrlStr, string FLongitude, string FLatitude, string choiceAddressTitle
            , string FShowObject, string FUserID, string AtUserID, int OpenType, int FType, int FVisitType, int FvisitObject, string FNeeds, string FLocationPoint)
        {
            // No attachment records are built in this method, so an empty array is passed. File
            // addresses reach ReleaseWorkCircle only inside the UrlStr string, and the literal
            // "微信小程序" is passed as the posting source.
            crm_EnclosurePath[] infoList = new crm_EnclosurePath[0];
            // FUserID is converted with Convert.ToInt32 before the try block below. Non-numeric
            // text therefore throws a FormatException out of this method instead of becoming a
            // showMessage reply, and a null string converts to 0.
            string result = _public.ReleaseWorkCircle(Convert.ToInt32(FUserID), Cont, UrlStr, infoList, AtUserID, "微信小程序"
                , OpenType, FType, FVisitType, FvisitObject, FLongitude, FLatitude, choiceAddressTitle, FNeeds, FLocationPoint);

            // The release result is read as a number when it parses as one. Otherwise the catch
            // treats it as message text for the client.
            try
            {
               // A positive number counts as success, while 0 or a negative value gives the fixed
               // text 发布失败. A null result also lands here because Convert.ToInt32 of a null string
               // yields 0. Example: "57" gives Code ok with Result ok, and "0" gives showMessage
               // with 发布失败.
               int num= Convert.ToInt32(result);
                return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
                {
                    Code = num > 0 ? "ok" : "showMessage",
                    Result = num > 0 ? "ok" : "发布失败"
                });
            }
            catch (Exception)
            {
                // Any parse failure, such as a text reply or a number too large for Int32, returns
                // the raw result so the client can display it.
                return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
                {
                    Code = "showMessage",
                    Result = result
                });
            }
        }

        /// <summary>
        /// 收藏与取消收藏动态接口
        /// </summary>
        /// <param name="FWorkCircleID">动态ID</param>
        /// <param name="FUserID">用户ID</param>
        /// <returns></returns>
        public string Collection(int FWorkCircleID, int FUserID)
        {
            // One call serves both directions. The business layer returns its own response string,
            // which is passed back unchanged.
            return bll.Collection(FWorkCircleID, FUserID);
        }
        /// <summary>
        /// 删除动态接口——单个
        /// </summary>
        /// <param name="FWorkCircleID">动态ID</param>
        /// <param name="FUserID">用户ID</param>
        /// <returns></returns>
        public string DeleteOneWorkCircle(int FWorkCircleID, int FUserID)
        {
            // Single delete goes through the business object, while the batch delete below goes
            // through the other object and is wrapped here.
            return bll.DeleteOneWorkCircle(FWorkCircleID, FUserID);
        }
        /// <summary>
        /// 删除动态--批量
        /// </summary>
        /// <param name="FID">动态ID字符串 默认,隔开</param>
        /// <param name="FUserID">用户ID</param>
        /// <returns></returns>
        public string DeleteWorkCircle(string FID, int FUserID)
        {
            // FID is handed over as one comma-separated string and is not split here. Success is
            // recognised only by the exact uppercase "OK", so "ok" or "OK " would be reported as
            // showMessage.
            string result = _public.DeleteWorkCircle(FID, FUserID);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }
        /// <summary>
        /// 获取某一拜访记录的信息
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public string QueryOneActivityRecord(int FID, int FUserID)
        {
            // Only the first table of the returned DataSet is serialized, and a DataSet with no
            // tables makes Tables[0] throw. The resulting JSON text becomes Result and is
            // serialized again with the envelope, so clients must decode Result a second time.
            string result = DorveLio.Help.JsonHelper.ToJson(_public.QueryOneActivityRecord(FID, FUserID).Tables[0]);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = result
            });
        }
        /// <summary>
        /// 转发动态
        /// </summary>
        /// <param name="Cont"></param>
        /// <param name="FShowObject"></param>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <param name="AtUserID"></param>
        /// <returns></returns>
        public string Forward(string Cont, string FShowObject, string FUserID, string FID, string AtUserID, int OpenType = 0)
        {
            // OpenType defaults to 0 when the caller omits it. FShowObject and the other strings
            // are forwarded unconverted.
            return bll.Forward(Cont, FShowObject, FUserID, FID, AtUserID, OpenType);
        }
        /// <summary>
        /// 点赞与取消点赞
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        public string Fabulous(string FUserID, string FID)
        {
            // Both IDs stay strings here. Any conversion happens in the business layer.
            return bll.Fabulous(FUserID, FID);
        }
        /// <summary>
        /// 评论与回复
        /// </summary>
        /// <param name="FWorkCircleID"></param>
        /// <param name="FUserID"></param>
        /// <param name="Content"></param>
        /// <param name="FReplyID"></param>
        /// <param name="FReplyUserID"></param>
        /// <returns></returns>
        public string Comment(int FWorkCircleID, int FUserID, string Content, int FReplyID, int FReplyUserID, string CommentType)
        {

            // Comments and replies share this path. FReplyID and FReplyUserID are forwarded as
            // given, and the exact-"OK" mapping below is the same rule used by follow, unfollow
            // and comment deletion.
            string result = _public.Comment(FWorkCircleID, FUserID, Content, FReplyID, FReplyUserID, CommentType);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }




        #endregion

        #region 个人中心
        /// <summary>
        /// 验证码
        /// </summary>
        /// <param name="IsExist">是否验证手机号存在</param>
        /// <param name="MobilePhone">用户手机号码</param>
        /// <returns></returns>
        public string GetVerify(string IsExist, string MobilePhone)
        {
            // IsExist is a string flag forwarded unchanged. The business layer decides which
            // values it accepts.
            return bll.GetVerify(IsExist, MobilePhone);
        }
        /// <summary>
        /// 获取用户详细信息
        /// </summary>
        /// <param name="FUserID">需要查询的用户ID,为0时默认查询登录用户的个人信息</param>
        /// <param name="LoginUser">当前登录用户</param>
        /// <returns></returns>
        public string GetUserInfo(string FUserID, string LoginUser)
        {
            // Both user IDs stay strings. The rule about the value 0 is applied in the business
            // layer, not here.
            return bll.GetUserInfo(FUserID, LoginUser);
        }
        /// <summary>
        /// 上传人员坐标或位置（默认新建动态点位）
        /// </summary>
        /// <param name="Cont">撰写内容</param>        
        /// <param name="UrlStr">拼接好的图片地址</param>
        /// <param name="FLongitude">经度</param>
        /// <param name="FLatitude">纬度</param>
        /// <param name="Location">定位title</param>
        /// <param name="FUserID">发动态的人</param>
        /// <param name="FType">动态类型</param>
        /// <param name="FVisitType">访问类型，0，全部，1，客户，2，联系人，3，自定义</param>
        /// <param name="FvisitObject">对应拜访类型，如果选撰写，则客户,联系人，自定义的ID</param>
        /// <returns></returns>
        public string FieldPersonnel(string Cont, string UrlStr, string FLongitude, string FLatitude, string Location, string FUserID, string FType, string FVisitType, string FvisitObject, int OpenType = 0)
        {
            // The numeric-looking fields stay strings in this method, which performs no
            // conversion. OpenType defaults to 0.
            return bll.FieldPersonnel(Cont, UrlStr, FLongitude, FLatitude, Location, FUserID, FType, FVisitType, FvisitObject, OpenType);
        }

        /// <summary>
        /// 获取性别下拉列表数据
        /// </summary>
        /// <returns></returns>
        public string GetSexSelectData()
        {
            // Takes no arguments and returns the business string as is.
            return bll.GetSexSelectData();
        }
        /// <summary>
        /// 修改用户信息
        /// </summary>
        /// <param name="Data">用户资料json字符串(FID必填)</param>
        public string UpdateUserInfo(string Data)
        {
            // Data is a JSON string that this method does not parse. Any missing FID is detected,
            // if at all, in the business layer.
            return bll.UpdateUserInfo(Data);
        }
        /// <summary>
        /// 获取员工列表
        /// </summary>
        public string GetUserList()
        {
            // Pass-through with no paging parameters, so the business layer decides how many rows
            // come back.
            return bll.GetUserList();
        }
        /// <summary>
        /// 获取关注列表
        /// </summary>
        public string GetFollowList(string FUserID)
        {
            // Pass-through; FUserID is not validated here.
            return bll.GetFollowList(FUserID);
        }
        /// <summary>
        /// 获取粉丝列表
        /// </summary>
        public string GetFansList(string FUserID)
        {
            // Same shape as the follow list: a string user ID forwarded unchanged.
            return bll.GetFansList(FUserID);
        }
        /// <summary>
        /// 取消关注
        /// </summary>
        /// <param name="FUserID">用户ID</param>
        /// <param name="FollowUserID">被关注人ID</param>
        /// <returns></returns>
        public string CancelFollow(int FUserID, int FollowUserID)
        {
            // Exact "OK" becomes ok. Any other text, including an empty string, is returned with
            // showMessage so the client can show it.
            string result = _public.CancelFollow(FUserID, FollowUserID);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }
        /// <summary>
        /// 添加关注
        /// </summary>
        /// <param name="FUserID">用户ID</param>
        /// <param name="FollowUserID">被关注人ID</param>
        /// <returns></returns>
        public string AddFollow(int FUserID, int FollowUserID)
        {
            // Same envelope rule as CancelFollow above. The two differ only in the business method
            // they call.
            string result = _public.AddFollow(FUserID, FollowUserID);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }
        /// <summary>
        /// 我的页面
        /// </summary>
        /// <param name="FUserID">当前用户</param>
        /// <param name="ThirdManID">查看人</param>
        /// <returns></returns>
        public string QueryMyPageInfo(int FUserID, int ThirdManID)
        {
            // Pass-through. The business layer's string is returned without an envelope.
            return bll.QueryMyPageInfo(FUserID, ThirdManID);
        }
        /// <summary>
        /// 获取下拉框数据
        /// </summary>
        /// <returns></returns>
        public string GetSelectData(string QueryTypeString, int FUserID)
        {
            // QueryTypeString is forwarded as given. The types it may name are interpreted by the
            // business layer.
            return bll.GetSelectData(QueryTypeString, FUserID);
        }
        /// <summary>
        /// 获取地图数据
        /// </summary>
        /// <returns></returns>
        public string GetAddressSelectData()
        {
            // Pass-through with no arguments.
            return bll.GetAddressSelectData();
        }   
        #endregion

        #region 公海相关
        /// <summary>
        /// 客户操作接口（保存、修改、删除）（接口传来的时间应该没有加8小时）
        /// </summary>
        /// <param name="_action">操作：Create（保存）、Edit（修改）、Delete（删除）</param>
        /// <param name="Data">客户明细数据</param>
        /// <param name="CustomerID">要修改的客户ID，保存的话传"NULL"</param> 
        /// <param name="FromPage">来源页面:Customer(客户页),Contactor(联系人页),SaleLead(销售线索)</param>
        /// <returns></returns>
        public string OperationOneCustomer(string _action, string Data, string CustomerID, int FUserID, string FromPage)
        {
            // Data is not parsed in this method, so no time adjustment on its fields happens here.
            // CustomerID stays a string, which lets the literal "NULL" reach the business layer.
            return bll.OperationOneCustomer(_action, Data, CustomerID, FUserID, FromPage);
        }

        /// <summary>
        /// 根据ID查询对应客户信息
        /// </summary>
        /// <param name="CustomerID">客户ID</param>
        /// <returns></returns>
        public string QueryOneCustomer(int CustomerID)
        {
            // Pass-through with an int customer ID.
            return bll.QueryOneCustomer(CustomerID);
        }
        /// <summary>
        /// 获取公海列表数据
        /// </summary>
        /// <param name="Search">搜索条件</param>
        /// <returns></returns>
        public string QuerySeaList(string Search)
        {
            // Search is forwarded without trimming or escaping in this method.
            return bll.QuerySeaList(Search);
        }
        /// <summary>
        /// 查询公海内剩余数
        /// </summary>
        /// <param name="Sea"></param>
        /// <returns></returns>
        public string QuerySeaReceiveCount(int Sea, int FBillID, int FUserID)
        {
            // Three int arguments forwarded unchanged.
            return bll.QuerySeaReceiveCount(Sea, FBillID, FUserID);
        }
        /// <summary>
        /// 获取客户相关联系人及其他信息
        /// </summary>
        /// <param name="CustomerID">客户ID</param>
        /// <returns></returns>
        public string GetCustomerRelatedInformation(string CustomerID)
        {
            // CustomerID is a string here although QueryOneCustomer above takes an int.
            return bll.GetCustomerRelatedInformation(CustomerID);
        }
        /// <summary>
        /// 从公海领取客户
        /// </summary>
        /// <param name="CustomerID">领取的客户ID集（||隔开)</param>
        /// <param name="FUserID">领取人</param>
        /// <returns></returns>
        public string ReceiveCustomer(string CustomerID, string FUserID)
        {
            // The ID list is forwarded as one string. Splitting on the separator happens in the
            // business layer.
            return bll.ReceiveCustomer(CustomerID, FUserID);
        }
        /// <summary>
        /// 退回客户到公海
        /// </summary>
        /// <param name="CustomerID">退回的客户ID集（||隔开)</param>
        /// <param name="FUserID">退回的操作人ID</param>
        /// <param name="Reason">退回原因</param>
        /// <returns></returns>
        public string ReturnCustomer(string CustomerID, int FUserID, string Reason)
        {
            // Reason is forwarded unchanged and may be null or empty as far as this method is
            // concerned.
            return bll.ReturnCustomer(CustomerID, FUserID, Reason);
        }
        /// <summary>
        /// 将公海客户分配给其他用户
        /// </summary>
        /// <param name="CustomerID">需要修改的客户ID</param>
        /// <param name="FUserID">需要转移到的人员ID</param>
        /// <param name="ActionUser">操作人</param>
        /// <returns></returns>
        public string DistributionCustomer(string CustomerID, int FUserID, int ActionUser)
        {
            // Pass-through. The customer ID string is not split or checked here.
            return bll.DistributionCustomer(CustomerID, FUserID, ActionUser);
        }
        /// <summary>
        /// 转移客户公海
        /// </summary>
        /// <param name="CustomerID">需要修改的客户ID,多个用||隔开</param>
        /// <param name="ActionUser">修改人</param>
        /// <returns></returns>
        public string TransferCustomer(string CustomerID, int ActionUser, int TransferCustomerSea)
        {
            // Pass-through of the ID list, the acting user and the target sea.
            return bll.TransferCustomer(CustomerID, ActionUser, TransferCustomerSea);
        }

        /// <summary>
        /// 离职替换
        /// </summary>
        /// <param name="CustomerID">需要转移的客户ID，多个客户用||隔开</param>
        /// <param name="ActionUser">操作人</param>
        /// <param name="FToUserID">接收人</param>
        /// <param name="IsSaveTeam">客户团队成员是否原团队保持</param>
        /// <param name="IsContainContact">客户是否包含联系人</param>
        /// <param name="IsSaveContactTeam">联系人团队成员是否原团队保持</param>
        /// <param name="IsContainSaleLead">客户是否包含销售线索</param>
        /// <param name="IsSaveSaleLeadTeam">销售线索团队成员是否原团队保持</param>
        /// <returns></returns>
        public string ReplaceCustomerToUser(string CustomerID, int ActionUser, string FToUserID, string IsSaveTeam,
            string IsContainContact, string IsSaveContactTeam, string IsContainSaleLead, string IsSaveSaleLeadTeam)
        {
            // All five yes/no options arrive as strings and are forwarded without conversion.
            // Their accepted spellings are defined by the business layer.
            return bll.ReplaceCustomerToUser(CustomerID, ActionUser, FToUserID, IsSaveTeam, IsContainContact,
                IsSaveContactTeam, IsContainSaleLead, IsSaveSaleLeadTeam);
        }


        #endregion

        #region 联系人相关

        /// <summary>
        /// 查询某条联系人
        /// </summary>
        /// <param name="FEntryID">联系人ID</param>
        /// <returns></returns>
        public string QueryOneContact(int FEntryID)
        {
            // Pass-through with an int contact ID.
            return bll.QueryOneContact(FEntryID);
        }

        /// <summary>
        /// 联系人操作（新增保存、修改、删除）
        /// </summary>
        /// <param name="_action">操作：Create（新增保存）、Edit（修改）、Delete（删除）</param>
        /// <param name="ContactID">要修改的联系人ID 不需要传入NULL</param>
        /// <param name="FUserID">操作人ID</param>
        /// <param name="Data">数据json</param>
        /// <returns></returns>
        public string OperationOneContact(string _action, string ContactID, int FUserID, string Data)
        {
            // _action, ContactID and Data go through unchecked, so an unknown action is handled,
            // or not, by the business layer.
            return bll.OperationOneContact(_action, ContactID, FUserID, Data);
        }

        /// <summary>
        /// 联系人下拉框数据
        /// </summary>
        /// <returns></returns>
        public string GetContactSelectData()
        {
            // No arguments; returns the business string directly.
            return bll.GetContactSelectData();
        }

        /// <summary>
        /// 删除联系人
        /// </summary>
        /// <param name="ContactID">联系人ID</param>
        /// <param name="FUserID">操作人</param>
        /// <returns></returns>
        public string DeleteContact(string ContactID, int FUserID)
        {
            // Pass-through. ContactID is a string and may hold more than one ID if the business
            // layer accepts that.
            return bll.DeleteContact(ContactID, FUserID);
        }

        /// <summary>
        /// 联系人离职替换
        /// </summary>
        /// <param name="Contact">需要转移的联系人，单个联系人用||隔开</param>
        /// <param name="ActionUser">操作人</param>
        /// <param name="FToUserID">接收人</param>
        /// <param name="IsSaveTeam">联系人团队成员是否原团队保留</param>
        /// <param name="JudgeJurisdiction">是否判断权限</param>
        /// <returns></returns>
        public string ReplacContactToUser(string Contact, int ActionUser, string FToUserID, string IsSaveTeam, bool JudgeJurisdiction)
        {
            // JudgeJurisdiction is a real bool here, unlike the string flags of
            // ReplaceCustomerToUser.
            return bll.ReplacContactToUser(Contact, ActionUser, FToUserID, IsSaveTeam, JudgeJurisdiction);
        }

        #endregion

        #region 销售线索相关
        /// <summary>
        /// 查询线索列表
        /// </summary>
        /// <param name="Page">页码</param>
        /// <param name="FUserID">用户ID</param>
        /// <param name="QueryType">查询类型</param>
        /// <param name="Search">搜索条件</param>
        /// <param name="OrderByText">排序字段</param>
        /// <param name="Order">排序方式</param>
        /// <param name="CustomerID">客户ID</param>
        /// <returns></returns>
        public string QuerySaleLeadList(int Page, int FUserID, string QueryType, string Search, string OrderByText, string Order, int CustomerID)
        {
            // Paging, sorting field and direction are forwarded as raw values. OrderByText and
            // Order are not restricted in this method.
            return bll.QuerySaleLeadList(Page, FUserID, QueryType, Search, OrderByText, Order, CustomerID);
        }
        /// <summary>
        /// 查询某个销售线索
        /// </summary>
        /// <param name="LeadID"></param>
        /// <returns></returns>
        public string QueryOneSaleLead(int LeadID)
        {
            // Pass-through with an int lead ID.
            return bll.QueryOneSaleLead(LeadID);
        }
        /// <summary>
        /// 获取销售线索下拉框数据
        /// </summary>
        /// <returns></returns>
        public string GetSaleleadSelectData(int FUserID)
        {
            // Pass-through.
            return bll.GetSaleleadSelectData(FUserID);
        }
        /// <summary>
        /// 新增 编辑 销售线索操作
        /// </summary>
        /// <param name="_action">操作类型 Create 或者 Edit</param>
        /// <param name="LeadID">销售线索ID</param>
        /// <param name="FUserID">用户ID</param>
        /// <param name="Data">数据</param>
        /// <returns></returns>
        public string OperationOneSaleLead(string _action, string LeadID, int FUserID, string Data, string FormPage)
        {
            // FormPage is forwarded alongside the action. No action value is checked here.
            return bll.OperationOneSaleLead(_action, LeadID, FUserID, Data, FormPage);
        }

        /// <summary>
        /// 删除某个销售线索
        /// </summary>
        /// <param name="LeadID">线索ID</param>
        /// <param name="FUser">操作人</param>
        /// <returns></returns>
        public string DeleteSaleLead(string LeadID, int FUser)
        {
            // LeadID is a string even though QueryOneSaleLead takes an int.
            return bll.DeleteSaleLead(LeadID, FUser);
        }
        /// <summary>
        /// 查询销售线索公海列表
        /// </summary>
        /// <param name="Search"></param>
        /// <returns></returns>
        public string QuerySaleLeadSeaList(string Search)
        {
            // Pass-through.
            return bll.QuerySaleLeadSeaList(Search);
        }
        /// <summary>
        /// 查询某个公海下销售线索列表 
        /// </summary>
        /// <param name="Sea">公海ID</param>
        /// <param name="Search">搜索操作</param>
        /// <param name="FUserID">登录人ID</param>
        /// <param name="Page">页面</param>
        /// <returns></returns>
        public string QuerySaleLeadSeaLeadList(int Sea, string Search, int FUserID, int Page)
        {
            // Argument order differs from the method parameters' documentation order only in
            // naming. Values are forwarded positionally as received.
            return bll.QuerySaleLeadSeaLeadList(Sea, Search, FUserID, Page);
        }
        /// <summary>
        /// 领取销售线索
        /// </summary>
        /// <param name="LeadID">领取的销售线索ID集（||隔开)</param>
        /// <param name="FUserID">领取人</param>
        /// <returns></returns>
        public string ReceiveSaleLead(string LeadID, int FUserID)
        {
            // Pass-through of the lead ID list and the receiving user.
            return bll.ReceiveSaleLead(LeadID, FUserID);
        }

        /// <summary>
        /// 退回销售线索到公海
        /// </summary>
        /// <param name="LeadID">LeadID:退回的线索ID集（||隔开)</param>
        /// <param name="FUserID">退回的操作人ID</param>
        /// <param name="Reason">退回原因</param>
        /// <returns></returns>
        public string ReturnSaleLead(string LeadID, int FUserID, string Reason)
        {
            // Same shape as ReturnCustomer, for leads.
            return bll.ReturnSaleLead(LeadID, FUserID, Reason);
        }

        /// <summary>
        /// 将公海中的销售线索分配给其他用户
        /// </summary>
        /// <param name="LeadID">需要修改的客户ID,多个用||隔开</param>
        /// <param name="FUserID">需要转移到的人员ID</param>
        /// <param name="ActionUser">修改人</param>
        /// <returns></returns>
        public string DistributionSaleLead(string LeadID, string FUserID, int ActionUser)
        {
            // FUserID is a string here, while DistributionCustomer takes an int.
            return bll.DistributionSaleLead(LeadID, FUserID, ActionUser);
        }

        /// <summary>
        /// 转移销售线索公海
        /// </summary>
        /// <param name="LeadID">需要修改的线索ID，多个用||隔开</param>
        /// <param name="ActionUser">修改人</param>
        /// <param name="FToUserID">接受人ID</param>
        /// <param name="TransferSaleSea">需要转移到的公海ID</param>
        /// <returns></returns>
        public string TransferSaleLead(string LeadID, string ActionUser, string TransferSaleSea, string FToUserID)
        {
            // ActionUser, TransferSaleSea and FToUserID are all strings here and forwarded
            // unconverted.
            return bll.TransferSaleLead(LeadID, ActionUser, TransferSaleSea, FToUserID);
        }

        /// <summary>
        /// 销售线索离职替换
        /// </summary>
        /// <param name="LeadID">需要转移的线索ID</param>
        /// <param name="ActionUser">操作人</param>
        /// <param name="FToUserID">接收人</param>
        /// <param name="IsSaveTeam">联系人团队成员是否原团队保留</param>
        /// <param name="JudgeJurisdiction">是否判断权限</param>
        /// <returns></returns>
        public string ReplacSaleLeadToUser(string LeadID, int ActionUser, string FToUserID, string IsSaveTeam, bool JudgeJurisdiction)
        {
            // Pass-through; JudgeJurisdiction controls a permission check inside the business
            // layer.
            return bll.ReplacSaleLeadToUser(LeadID, ActionUser, FToUserID, IsSaveTeam, JudgeJurisdiction);
        }
        

        #endregion
        #region 作废
        /// <summary>
        /// 作废客户（客户公海）
        /// </summary>
        /// <param name="CustomerID">客户ID</param>
        /// <param name="FUser">作废人</param>
        /// <returns></returns>
        public string DiscardCustomer(string CustomerID, int FUser)
        {
            // Pass-through. Void operations for customers, leads and contacts each have their own
            // business method.
            return bll.DiscardCustomer(CustomerID, FUser);
        }
        /// <summary>
        /// 作废线索（线索公海）
        /// </summary>
        /// <param name="LeadID">线索ID</param>
        /// <param name="FUser">作废人</param>
        /// <returns></returns>
        public string DiscardSaleLead(string LeadID, int FUser)
        {
            // Pass-through for leads.
            return bll.DiscardSaleLead(LeadID, FUser);
        }
        /// <summary>
        /// 作废联系人（联系人）
        /// </summary>
        /// <param name="ContactID"></param>
        /// <param name="FUser"></param>
        /// <returns></returns>
        public string DiscardContact(string ContactID, int FUser)
        {
            // Pass-through for contacts.
            return bll.DiscardContact(ContactID, FUser);
        }
        #endregion


        #region 团队成员
        /// <summary>
        /// 查询团队成员
        /// </summary>
        /// <param name="ID">客户、线索或联系人ID</param>
        /// <returns></returns>
        public string QueryCustomerTeam(string ID)
        {
            // Pass-through. The ID string is forwarded unchanged.
            return bll.QueryCustomerTeam(ID);
        }

        /// <summary>
        /// 查询线索成员成员
        /// </summary>
        /// <param name="ID">客户、线索或联系人ID</param>
        /// <returns></returns>
        public string QuerySaleLeadTeam(string ID)
        {
            // Pass-through for lead teams.
            return bll.QuerySaleLeadTeam(ID);
        }

        /// <summary>
        /// 查询联系人成员成员
        /// </summary>
        /// <param name="ID">客户、线索或联系人ID</param>
        /// <returns></returns>
        public string QueryContactTeam(string ID)
        {
            // Pass-through for contact teams.
            return bll.QueryContactTeam(ID);
        }

        /// <summary>
        /// 客户添加团队成员
        /// </summary>
        /// <param name="Member">被添加的成员，多个成员用||隔开</param>
        /// <param name="ActionUser">操作人</param>
        /// <param name="CustomerID">客户ID</param>
        /// <param name="AssignAuthority">授权类型：0：增删改查，1：查询  2:不授权</param>
        /// <param name="Contact">联系人ID</param>
        /// <param name="ContactAssignAuthority">授权类型：0：增删改查，1：查询  2:不授权</param>
        /// <param name="SaleLead">销售线索ID</param>
        /// <param name="SaleLeadAssignAuthority">授权类型：0：增删改查，1：查询  2:不授权</param>
        /// <returns></returns>
        public string AddCustomerTeamMember(string Member, string ActionUser, string CustomerID, int AssignAuthority, string Contact, int ContactAssignAuthority, string SaleLead, int SaleLeadAssignAuthority)
        {
            // The customer, its contacts and its leads each carry their own authority level. All
            // eight values are forwarded together so one call can cover all three record kinds.
            return bll.AddCustomerTeamMember(Member, ActionUser, CustomerID, AssignAuthority,
                Contact, ContactAssignAuthority, SaleLead, SaleLeadAssignAuthority);
        }

        /// <summary>
        /// 添加联系人团队成员
        /// </summary>
        /// <param name="Member">被添加的成员，多个成员用||隔开</param>
        /// <param name="ActionUser">操作人</param>
        /// <param name="EntryID">团队成员</param>
        /// <param name="AssignAuthority">授权类型：0：增删改查，1：查询  2:不授权</param>
        /// <param name="JudgeJurisdiction">是否判断权限</param>
        /// <returns></returns>
        public string AddContactTeamMember(string Member, int ActionUser, string EntryID, int AssignAuthority, bool JudgeJurisdiction)
        {
            // Pass-through; EntryID stays a string.
            return bll.AddContactTeamMember(Member, ActionUser, EntryID, AssignAuthority, JudgeJurisdiction);
        }

        /// <summary>
        /// 添加销售线索团队成员
        /// </summary>
        /// <param name="Member">被添加的成员，多个成员用||隔开</param>
        /// <param name="ActionUser">操作人</param>
        /// <param name="LeadID">线索ID</param>
        /// <param name="AssignAuthority">授权类型：0：增删改查，1：查询  2:不授权</param>
        /// <param name="JudgeJurisdiction">是否判断权限</param>
        /// <returns></returns>
        public string AddSaleLeadTeamMember(string Member, int ActionUser, int LeadID, int AssignAuthority, bool JudgeJurisdiction)
        {
            // LeadID is an int here, while RemoveSaleLeadTeamMember names the same value Sale.
            return bll.AddSaleLeadTeamMember(Member, ActionUser, LeadID, AssignAuthority, JudgeJurisdiction);
        }

        /// <summary>
        /// 客户移除团队成员
        /// </summary>
        /// <param name="CustomerID">客户ID</param>
        /// <param name="Member">被移除的成员，多个成员用||隔开</param>
        /// <param name="UserID">操作人ID</param>
        /// <param name="Contact">联系人IDs</param>
        /// <param name="SaleLead">销售线索IDs</param>
        /// <returns></returns>
        public string RemoveCustomerTeamMember(string CustomerID, string Member, int UserID, string Contact, string SaleLead)
        {
            // Contact and SaleLead ID strings go along with the customer so the business layer can
            // remove members from related records in the same call.
            return bll.RemoveCustomerTeamMember(CustomerID, Member, UserID, Contact, SaleLead);
        }

        /// <summary>
        /// 移除联系人团队成员
        /// </summary>
        /// <param name="EntryID">联系人ID</param>
        /// <param name="Member">被移除的成员，多个成员用||隔开</param>
        /// <param name="UserID">操作人ID</param>
        /// <param name="JudgeJurisdiction">是否判断权限</param>
        /// <returns></returns>
        public string RemoveContactTeamMember(string EntryID, string Member, int UserID, bool JudgeJurisdiction)
        {
            // Pass-through with the permission flag.
            return bll.RemoveContactTeamMember(EntryID, Member, UserID, JudgeJurisdiction);
        }

        /// <summary>
        /// 移除销售线索团队成员
        /// </summary>
        /// <param name="Sale">销售线索ID</param>
        /// <param name="Member">被移除的成员，多个成员用||隔开</param>
        /// <param name="UserID">操作人ID</param>
        /// <param name="JudgeJurisdiction">是否判断权限</param>
        /// <returns></returns>
        public string RemoveSaleLeadTeamMember(int Sale, string Member, int UserID, bool JudgeJurisdiction)
        {
            // Pass-through with the permission flag.
            return bll.RemoveSaleLeadTeamMember(Sale, Member, UserID, JudgeJurisdiction);
        }

        /// <summary>
        /// 赋予团队成员临时权限
        /// </summary>
        /// <param name="Member">被授权成员</param>
        /// <param name="FID">主表ID</param>
        /// <param name="Type">操作类型，客户，联系人，线索</param>
        /// <param name="FBillID">表ID</param>
        /// <returns></returns>
        public string GiveTeamMeberJurisdiction(string Member, string FID, string Type, int FBillID)
        {
            // Type names the record kind as a string. The business layer decides how it maps to a
            // table.
            return bll.GiveTeamMeberJurisdiction(Member, FID, Type, FBillID);
        }

        /// <summary>
        /// 查询某(个)团队成员对某(个)数据所能操作的功能
        /// </summary>
        /// 参数：团队成员对某条数据，TabName 表姓名
        /// <returns></returns>
        public string QueryUserActionJurisdiction(string ID, int ActionUser, string TableName)
        {
            // TableName is forwarded as given and is not checked against a list here.
            return bll.QueryUserActionJurisdiction(ID, ActionUser, TableName);
        }
        #endregion

        #region 公共流程（可复用的操作）
        /// <summary>
        /// 获取下拉框数据
        /// </summary>
        /// <param name="GetType">types|tags|source各类型相关下拉数据</param>
        /// <returns></returns>
        public string GetDropdownBoxData(string GetType)
        {
            // GetType is forwarded unchanged. Unknown type names are handled by the business
            // layer.
            return bll.GetDropdownBoxData(GetType);
        }

        #endregion

        #region 权限相关
        /// <summary>
        /// 查询用户某值的具体权限功能
        /// </summary>
        /// <param name="FUserID">用户id</param>
        /// <param name="FBillID">表ID</param>
        /// <returns></returns>
        public string MonitorUserJurisdiction(string FUserID, string FBillID)
        {
            // Both IDs are strings and are forwarded unconverted.
            return bll.MonitorUserJurisdiction(FUserID, FBillID);
        }

        /// <summary>
        /// 查询菜单权限
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="MenuName"></param>
        /// <returns></returns>
        public string MonitorUserMenuJurisdiction(string FUserID, string MenuName)
        {
            // Pass-through.
            return bll.MonitorUserMenuJurisdiction(FUserID, MenuName);
        }

        /// <summary>
        /// 查询顶部按钮权限
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="MenuName">菜单名</param>
        /// <returns></returns>
        public string MonitorUserActionJurisdiction(string FUserID, string MenuName, string ActionName) {
            // Pass-through.
            return bll.MonitorUserActionJurisdiction(FUserID, MenuName, ActionName);
        }

        #endregion
 
        #region 客户项目
        /// <summary>
        /// 获取所有转客户项目
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public string QueryToDeptList(string FUserID)
        {
            // Code is fixed at ok. Result is whatever QueryToDeptList returns, placed into the
            // envelope without a separate serialization step here.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.QueryToDeptList(FUserID)
            }); 
        }
        /// <summary>
        /// 获取当前登录用户所在转化项目
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public string QueryDeptList(string FUserID)
        {
            // Same fixed-ok envelope as the previous method.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.QueryDeptList(FUserID)
            }); 
        }
        /// <summary>
        /// 客户项目数据补全
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public string QueryUserDeptAndToDept(int FUserID)
        {
            // Same fixed-ok envelope, with an int user ID.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.QueryUserDeptAndToDept(FUserID)
            }); 
        }
        #endregion

        #region 删除修改保存（客户、线索、联系人）
        /// <summary>
        /// 获取所有启用的方案分组数和方案
        /// </summary>
        /// <param name="FBillId">FBillID</param>
        /// <param name="FUserID">用户ID</param>
        /// <param name="FPage">页数</param>
        /// <param name="FLimit"></param>
        /// <param name="FSolutionSeaGroupID">选中的方案分组ID</param>
        /// <param name="FKeyWord"></param>
        /// <param name="FOrderField"></param>
        /// <param name="FAscDesc"></param>
        /// <returns></returns>
        public string GetListData(int FBillId, int FUserID, int FPage, int FLimit, int FSolutionSeaGroupID, string FKeyWord, string FOrderField, string FAscDesc)
        {
            // Code is fixed at ok. Paging, keyword filtering and ordering are all left to
            // GetListData, and FOrderField and FAscDesc are forwarded as raw strings.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetListData(FBillId, FUserID, FPage, FLimit, FSolutionSeaGroupID, FKeyWord, FOrderField, FAscDesc)
            }); 
        }

        /// <summary>
        /// 获取某一条的数据
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        public string GetOneData(int FBillID, int FID)
        {
            // Fixed-ok envelope around a single-record lookup, so a missing record is only visible
            // in Result.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetOneData(FBillID, FID)
            });
        }

        /// <summary>
        /// 新增修改删除按钮操作
        /// </summary>
        /// <param name="FBillID">表ID</param>
        /// <param name="_action">操作</param>
        /// <param name="FUserID">操作人</param>
        /// <param name="FIDs">要修改或删除的数据</param>
        /// <param name="JsonData">新增或修改的数据</param>
        /// <param name="FDeptID">客户项目</param>
        /// <param name="FToDeptID">转化项目</param>
        /// <returns></returns>
        public string ButtonMethod(string FBillID, string _action, string FUserID, string FIDs, string JsonData, int FDeptID, int FToDeptID)
        {
            // FBillID and FUserID arrive as strings and are converted with Convert.ToInt32 outside
            // any try block. Null gives 0, and non-numeric text throws out of this method.
            string result = _public.ButtonMethod(Convert.ToInt32(FBillID), _action, Convert.ToInt32(FUserID), FIDs, JsonData, FDeptID, FToDeptID);

            // Only for the add and modify actions, a result that parses as a 64-bit integer is
            // replaced with "OK". For example "10086" becomes "OK", while a text message stays as
            // returned.
            if (_action == "新增" || _action == "修改")
            {
                // The empty catch keeps result unchanged when it is not numeric, so a message
                // reaches the client as written.
                try {
                    // Int64 is used so larger numeric results still parse. The parsed value itself
                    // is discarded.
                    Convert.ToInt64(result);
                    result = "OK";
                } catch (Exception) { }
            }
            // Three exact strings count as success: "OK", "AddContactOK" and "AddContactFail". A
            // contact-creation failure therefore still reports Code ok, with the marker in Result.
            // Any other result, including a number returned for a delete, becomes showMessage.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" || result == "AddContactOK" || result == "AddContactFail" ? "ok" : "showMessage",
                Result = result
            });
        }
        #endregion

        #region 公海按钮（分配、转移、领取、退回、删除）
        /// <summary>
        /// 公海按钮操作（分配、转移、领取、退回、删除）
        /// </summary>
        /// <param name="FBillID">表ID</param>
        /// <param name="_action">操作：作废、恢复、关闭、激活、删除、退回、分配、转移、标记、批量修改、移除</param>
        /// <param name="FUserID">操作人</param>
        /// <param name="FIDs">要操作的IDs|</param>
        /// <param name="FDeptID">客户项目</param>
        /// <param name="FToDeptID">转化项目</param>
        /// <returns></returns>
        public string Sea_ButtonMethod(int FBillID, string _action, int FUserID, string FIDs, string JsonData, int FDeptID, int FToDeptID)
        {
            // Unlike ButtonMethod, numeric results are not normalised here. Only the exact "OK"
            // maps to ok, and all IDs arrive already typed as ints.
            string result = _public.Sea_ButtonMethod(FBillID, _action, FUserID, FIDs, JsonData, FDeptID, FToDeptID);

            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }

        /// <summary>
        /// 作废操作
        /// </summary>
        /// <param name="FBillID">表ID</param>
        /// <param name="FIDs">要作废的字段ID||隔开</param>
        /// <returns></returns>
        public string IsBanStatus(int FBillID, string FIDs)
        {
            // Exact "OK" means none of the listed records blocks the operation. Any other text
            // goes back with showMessage.
            string result = _public.IsBanStatus(FBillID, FIDs);

            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }
        /// <summary>
        /// 是否已作废（客户/线索/联系人）
        /// </summary>
        /// <param name="FBillID">表ID</param>
        /// <param name="FUserID">操作人</param>
        /// <param name="FIDs">数据ID集合</param>
        /// <returns></returns>
        public string IsBanAndButtonPower(int FBillID, int FUserID, string FIDs, string Type)
        {
            // Type "FDelete" skips the void-status lookup and starts from "OK". Every other Type
            // first asks IsBanStatus about FIDs.
            string result = Type == "FDelete" ? "OK" : _public.IsBanStatus(FBillID, FIDs);

            // Stops at the first failing check, so the permission lookup below never runs when the
            // status check fails.
            if (result != "OK")
            {
                return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
                {
                    Code = "showMessage",
                    Result = result
                });
            }

            // The same Type string reaches the permission check, so Type both decides whether the
            // status check is skipped and which permission is tested.
            string result_Power = _public.Is_QEDT_PowerStatus(FBillID, FUserID, Type, FIDs);

            // A permission failure returns that check's own message with showMessage.
            if (result_Power != "OK")
            {
                return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
                {
                    Code = "showMessage",
                    Result = result_Power
                });
            }

            // Success carries only Code ok and leaves Result at its default, so clients should not
            // expect a message here.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok"
            });
        }

        #endregion

        #region 公海列表（方案分组、数据列表）

        /// <summary>
        /// 方案分组列表
        /// </summary>
        /// <param name="FBillID">表ID</param>
        /// <param name="FUserID">用户ID</param>
        /// <returns></returns>
        public string GetSeaGroup(int FBillID, int FUserID)
        {
            // Same double encoding as QueryOneActivityRecord: the first table becomes JSON text,
            // which is then wrapped and serialized again.
            string queryResult = DorveLio.Help.JsonHelper.ToJson(_public.GetSeaGroup(FBillID, FUserID).Tables[0]);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = queryResult
            });
        }
        #endregion


        #region 查询某客户下联系人列表（客户详情、联系人页面）
        /// <summary>
        /// 获取某一客户下的联系人列表
        /// </summary>
        /// <param name="FCustID"></param>
        /// <returns></returns>
        public string GetOneCustContactList(int FCustID)
        {
            // Page 1 with a limit of 10000 asks for the customer's contacts in a single page of up
            // to 10000 rows. The serialized list is then nested as text inside the envelope.
            string result = DorveLio.Help.JsonHelper.ToJson(_public.GetOneCustContactList(FCustID,1,10000));

            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = result
            });
        }
        #endregion
    
        
        #region 文件
        /// <summary>
        /// 图片上传
        /// </summary>
        /// <returns></returns>
        public string ImageUpload(Stream file)
        {
            // Everything below runs in one try block. Any exception, including disk errors while
            // creating folders or writing the file, becomes a showMessage reply carrying the
            // exception message.
            try {
                //前端上传图片文件使用POST请求
                //根目录存储图片，图片存储规则：根目录file目录（不存在则创建  年目录（不存在则创建）   月目录（不存在则创建）

               DorveLio.Module.ApiResult result= _public.ImgSecCheck(file);

                // The content check runs before any parsing or disk work. A non-ok verdict is
                // serialized and returned exactly as ImgSecCheck built it.
                if (result.Code != "ok")
                {
                    return DorveLio.Help.JsonHelper.ToJson(result); 
                }
                // The virtual folder is /file/<year>/<month> with the month unpadded, so month 3
                // gives "/file/<year>/3". The same string is reused as the URL path in the reply.
                string serverVirtual = "/file/";

                //获取当前应用程序的虚拟目录
                serverVirtual += System.DateTime.Now.Year.ToString() + "/" + System.DateTime.Now.Month.ToString();

                // Maps the app-relative folder to a physical path under the site root.
                var savePath = System.Web.Hosting.HostingEnvironment.MapPath("~" + serverVirtual);

                // Creates the folder on the first upload of each month. CreateDirectory also
                // builds any missing parent, such as the year folder or /file itself.
                if (!System.IO.Directory.Exists(savePath))
                {
                    System.IO.Directory.CreateDirectory(savePath);
                }
                // Holds the stored file name built below, which also becomes the last segment of
                // the returned URL.
                string filename = "";
                // The whole request body is buffered in memory so it can be read once as text
                // lines to measure header sizes, then sliced as bytes at the computed offsets.
                using (MemoryStream ms = new MemoryStream())
                {
                    //把 Stream 转换成 byte[]
                    file.CopyTo(ms);
                    // Rewinds after CopyTo, which leaves the position at the end of the copied
                    // data.
                    ms.Position = 0;
                    // The reader is used only to obtain lines. Byte offsets are recomputed from
                    // UTF-8 lengths because StreamReader reads ahead in blocks, so ms.Position
                    // does not track the line being read.
                    using (StreamReader reader = new StreamReader(ms))
                    {
                        // The first line is the multipart boundary. Its byte length is kept
                        // because the closing boundary at the end of the body repeats the same
                        // text with extra bytes around it.
                        int fileDiskLen = Encoding.UTF8.GetBytes(reader.ReadLine() ?? "").Length;
                        // Start offset so far is the boundary line plus its CRLF, so a 40-byte
                        // boundary gives 42.
                        int fileBeginLen = fileDiskLen + 2;
                        // The second line is read as the part's Content-Disposition header, which
                        // carries the client's file name.
                        string fileInfo = reader.ReadLine();
                        // The stored name is a new GUID plus the original extension, so the
                        // client's base name never enters the path and two uploads of the same
                        // name do not collide.
                        filename = Guid.NewGuid().ToString() + ".";
                        if (!string.IsNullOrEmpty(fileInfo))
                        {
                            // Skips 9 characters past the match, the length of "filename=", and
                            // strips all double quotes. For example, a header ending in
                            // filename="photo.JPG" leaves photo.JPG.
                            int n = fileInfo.IndexOf("filename", StringComparison.CurrentCultureIgnoreCase);
                            string originalName = fileInfo.Substring(n + 9).Replace("\"", "");
                            // Keeps the text after the last dot, so photo.JPG gives JPG and the
                            // name becomes <guid>.JPG. With no dot, LastIndexOf returns -1 and the
                            // whole name is taken as the extension.
                            filename += originalName.Substring(originalName.LastIndexOf(".") + 1);
                            // The check runs on the constructed name, so only the extension
                            // decides. Case is ignored, so JPG passes.
                            if (!IsImageFile(filename))
                                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "只能上传图片文件" });
                        }
                        // Walks the part headers starting with the Content-Disposition line
                        // already read. Each line adds its UTF-8 byte length plus 2 for its CRLF,
                        // until the empty line that ends the headers.
                        while (fileInfo != null)
                        {
                            // Example: 42, plus a 60-byte disposition line (62), plus a 24-byte
                            // content-type line (26), plus the blank line (2), gives 132. That is
                            // the offset of the first byte of image data.
                            fileBeginLen += Encoding.UTF8.GetBytes(fileInfo).Length + 2;
                            // The blank separator line has already been counted above before the
                            // loop stops, so the offset lands just past it.
                            if (fileInfo == "") break;
                            fileInfo = reader.ReadLine();
                        }
                        //重置一下StringStream的起点位置
                        ms.Position = fileBeginLen;
                        // Cuts the closing trailer: a CRLF, the boundary text, "--" and a final
                        // CRLF, which is boundary length + 6 bytes. With a 40-byte boundary, the
                        // last 46 bytes are removed. This relies on the body holding exactly one
                        // part with a trailer of that shape.
                        ms.SetLength(ms.Length - (fileDiskLen + 6));
                        // CopyTo starts at the position set above, so ms1 receives only the bytes
                        // between the header end and the trimmed trailer.
                        var ms1 = new MemoryStream();
                        ms.CopyTo(ms1);
                        ms1.Position = 0;
                        // Writes the image as <folder>/<guid>.<ext>. WriteAllBytes replaces any
                        // existing file of that name.
                        System.IO.File.WriteAllBytes(savePath + "/" + filename, ms1.ToArray());
                    }
                }
                // The reply URL is a fixed host prefix plus the virtual path. Path.Combine with a
                // single argument returns it unchanged, so the forward slashes are kept.
                return DorveLio.Help.JsonHelper.ToJson(new DorveLio.Module.ApiResult()
                {
                    Code = "ok",
                    Result = "https://api.crm-host.example" + System.IO.Path.Combine(serverVirtual + "/" + filename)
                });
            }
            catch (Exception ex)
            {
                // Any exception's message is sent as Result with showMessage, so callers see the
                // same envelope shape on failure as on a rejected check.
                return DorveLio.Help.JsonHelper.ToJson(new DorveLio.Module.ApiResult()
                {
                    Code = "showMessage",
                    Result = ex.Message
                });
            }
        }

        /// <summary>
        /// 工单图片上传
        /// </summary>
        /// <returns></returns>
        public string WorkServerImageUpload(Stream file)
        {
            // Repeats the multipart handling of ImageUpload step for step. Only the target folder
            // differs, and the same offset arithmetic and trailer length apply.
            try
            {
                DorveLio.Module.ApiResult checkResult = _public.ImgSecCheck(file);

                // A failed content check returns the checker's envelope unchanged, before any
                // folder is created.
                if (checkResult.Code != "ok")
                {
                    return DorveLio.Help.JsonHelper.ToJson(checkResult);
                }
                // Work-order images go under /file/workserver/<year>/<month>, with the month
                // unpadded as in ImageUpload.
                string workServerVirtual = "/file/workserver/" + System.DateTime.Now.Year.ToString() + "/" + System.DateTime.Now.Month.ToString();

                var workServerPath = System.Web.Hosting.HostingEnvironment.MapPath("~" + workServerVirtual);

                // Creates the month folder and any missing parent on first use.
                if (!System.IO.Directory.Exists(workServerPath))
                {
                    System.IO.Directory.CreateDirectory(workServerPath);
                }
                string imageName = "";
                // Buffers the full body so it can be both line-read and byte-sliced.
                using (MemoryStream buffer = new MemoryStream())
                {
                    file.CopyTo(buffer);
                    buffer.Position = 0;
                    using (StreamReader lineReader = new StreamReader(buffer))
                    {
                        // Boundary line byte length, reused below to size the trailer that is cut
                        // off.
                        int boundaryLength = Encoding.UTF8.GetBytes(lineReader.ReadLine() ?? "").Length;
                        // Data offset begins after the boundary line and its CRLF.
                        int contentStart = boundaryLength + 2;
                        string headerLine = lineReader.ReadLine();
                        // A GUID name keeps uploads from overwriting each other and keeps the
                        // client name out of the path.
                        imageName = Guid.NewGuid().ToString() + ".";
                        if (!string.IsNullOrEmpty(headerLine))
                        {
                            // Nine characters past "filename" skips "filename=". Quotes are then
                            // removed from the remainder.
                            int nameIndex = headerLine.IndexOf("filename", StringComparison.CurrentCultureIgnoreCase);
                            string uploadedName = headerLine.Substring(nameIndex + 9).Replace("\"", "");
                            // Extension is the text after the last dot, or the whole remainder
                            // when there is no dot.
                            imageName += uploadedName.Substring(uploadedName.LastIndexOf(".") + 1);
                            // Rejects names whose extension is not one of the image types matched
                            // by IsImageFile.
                            if (!IsImageFile(imageName))
                                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "只能上传图片文件" });
                        }
                        // Adds each header line's byte length plus 2 until the blank line, giving
                        // the offset of the image bytes.
                        while (headerLine != null)
                        {
                            contentStart += Encoding.UTF8.GetBytes(headerLine).Length + 2;
                            if (headerLine == "") break;
                            headerLine = lineReader.ReadLine();
                        }
                        // Jumps to the first data byte computed above, ignoring where the
                        // StreamReader left the buffer's position.
                        buffer.Position = contentStart;
                        // Removes the closing boundary: boundary length plus 6 bytes for the CRLF
                        // before it, the trailing "--" and the final CRLF.
                        buffer.SetLength(buffer.Length - (boundaryLength + 6));
                        var content = new MemoryStream();
                        // Copies only the slice between the data offset and the new length.
                        buffer.CopyTo(content);
                        content.Position = 0;
                        System.IO.File.WriteAllBytes(workServerPath + "/" + imageName, content.ToArray());
                    }
                }
                // URL is the fixed host prefix plus the work-order virtual path and the generated
                // name.
                return DorveLio.Help.JsonHelper.ToJson(new DorveLio.Module.ApiResult()
                {
                    Code = "ok",
                    Result = "https://api.crm-host.example" + System.IO.Path.Combine(workServerVirtual + "/" + imageName)
                });
            }
            catch (Exception ex)
            {
                // Exceptions become showMessage with the exception text as Result.
                return DorveLio.Help.JsonHelper.ToJson(new DorveLio.Module.ApiResult()
                {
                    Code = "showMessage",
                    Result = ex.Message
                });
            }
        }
        /// <summary>
        /// 是否图片文件（jpg、jpeg、png、gif、bmp、webp）
        /// </summary>
        static bool IsImageFile(string fileName)
        {
            // The pattern is anchored at the end and matched case-insensitively. So "a.webp" and
            // "A.PNG" pass, while "a.png.txt" and "a." fail.
            return System.Text.RegularExpressions.Regex.IsMatch(fileName, @"\.(jpg|jpeg|png|gif|bmp|webp)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }
        #endregion

        
        #region 工作圈
        /// <summary>
        /// 获取当前登录人的登录类型
        /// </summary>
        /// <param name="FUserID">当前登录人</param>
        /// <returns>查询成功，Code==ok时，Result是登录类型字符串，客户、动态、客户加动态</returns>
        public string QueryOpenType(int FUserID)
        {
            // Pass-through. The business layer's string is returned unchanged.
            return bll.QueryOpenType(FUserID);
        } 
        #endregion
 
        #region 公共方法
        /// <summary>
        /// CRM：获取联系人类型项
        /// </summary>
        /// <returns></returns>
        public string GetRecordType()
        {
            // GetRecordType's result is serialized here and then placed in Result, so the items
            // arrive as JSON text nested inside the envelope.
            string result = DorveLio.Help.JsonHelper.ToJson(_public.GetRecordType());

            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = result
            }); 
        }
        /// <summary>
        /// 获取团队成员
        /// </summary>
        /// <param name="ID">团队成员ID</param>
        /// <param name="FBillID">表单ID</param>
        /// <returns></returns>
        public string QueryTeamMember(int ID, int FBillID)
        { 
            // The business value goes into Result without a separate serialization step here,
            // unlike GetRecordType above.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.QueryTeamMember(ID, FBillID)
            });
        }

       

        /// <summary>
        /// 删除关注
        /// </summary>
        /// <param name="FUserID">用户ID</param>
        /// <param name="FollowUserID">被关注人ID</param>
        /// <returns></returns>
        public string DeleteFollow(int FUserID, int FollowUserID)
        {
            // Goes through the business object, whereas CancelFollow above uses the other object
            // and wraps its reply here.
            return bll.DeleteFollow(FUserID, FollowUserID); 
        }
        /// <summary>
        /// 删除评论
        /// </summary>
        /// <param name="FUserID">删除人</param>
        /// <param name="FWorkCircleID">删除说说的ID</param>
        /// <param name="FID">评论ID</param>
        /// <returns></returns>
        public string DeleteComment(int FUserID, int FWorkCircleID, int FID)
        {
            // Exact "OK" maps to ok. Any other reply, such as a refusal text, comes back with
            // showMessage.
            string result = _public.DeleteComment(FUserID, FWorkCircleID, FID);

            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }


        /// <summary>
        /// 客户方案分配 获取未达标客户
        /// </summary>
        /// <returns></returns>
        public string GetNotServerCustomer(int FUserID,int FPage,int FLimit, int FSolutionID, string KeyWord, string FOrderField, string FAscDesc, int FID)
        {
            // Fixed-ok envelope around the paged list. Ordering and keyword values are forwarded
            // as raw strings.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetNotServerCustomer(FUserID,FPage,FLimit, FSolutionID, KeyWord, FOrderField, FAscDesc,FID)
            });
        }

        /// <summary>
        /// 经销商资源列表
        /// </summary>
        /// <returns></returns>
        public string GetDealerReferencesList(int FPage, int FLimit, string KeyWord, string FOrderField, string FAscDesc)
        {
            // Fixed-ok envelope. Paging and ordering are applied by the business call.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetDealerReferencesList(FPage, FLimit, KeyWord, FOrderField, FAscDesc)
            });
        }
        #endregion

        #region 工单管理相关

        #region 工单
        /// <summary>
        /// 服务中心列表
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <param name="Group"></param>
        /// <param name="KeyWord"></param>
        /// <param name="OrderField"></param>
        /// <param name="AscDesc"></param>
        /// <returns></returns>
        public string GetWorkServerList(int FUserID, int Page, int Limit, int Group, string KeyWord, string OrderField, string AscDesc)
        {
            // An eighth argument of 0 is always added, so this endpoint cannot pass any other
            // value for that parameter.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetWorkServerList(FUserID,Page,Limit,Group,KeyWord,OrderField,AscDesc, 0)
            });
        }
        /// <summary>
        /// 获取某条工单的具体信息
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public string GetOneWorkServerData(int FID, int FUserID)
        {
            // Fixed-ok envelope, so a missing work order is only visible in Result.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            { 
                Code = "ok",
                Result = _public.GetOneWorkServerData( FID, FUserID)
            });
        }
        /// <summary>
        /// 工单保存或提交审核
        /// </summary>
        /// <param name="Data">审核数据</param>
        /// <param name="ImagePaths">图片路径</param>
        /// <param name="ProductData">货品数据</param>
        /// <param name="FSubmit">是否提交审核</param>
        /// <param name="SubmitType">编辑还是新建</param>
        /// <param name="FID">ID</param>
        /// <param name="FUserID">用户ID</param>
        /// <param name="ServiceUser">工单责任人</param>
        /// <returns></returns>
        public string SubmitWorkServer(string Data, string ImagePaths, string ProductData,
            string FSubmit, string SubmitType,int FID, int FUserID, string ServiceUser)
        {
            // Code is ok regardless of what SubmitWorkServer returns, so a save or submit failure
            // is only visible in Result.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.SubmitWorkServer( Data, ImagePaths,ProductData, FSubmit, SubmitType, FID, FUserID, ServiceUser)
            });
        }

        /// <summary>
        /// 获取客户列表
        /// </summary>
        /// <param name="FUserID">登录人用户ID</param>
        /// <param name="QueryPlatform">查询平台，App或者CRM</param>
        /// <param name="Page">页码</param>
        /// <param name="Search">搜索功能</param>
        /// <param name="ApplyID">申请人ID</param>
        /// <param name="FCustID">选择的客户信息</param>
        /// <returns></returns>
        public string GetCustomerList(int FUserID, string QueryPlatform, int Page, string Search,long ApplyID, long FCustID)
        {
            // ApplyID and FCustID are longs here and are forwarded unchanged.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetCustomerList(FUserID, QueryPlatform, Page, Search, ApplyID, FCustID)
            });
        }
        /// <summary>
        /// 获取货品列表
        /// </summary>
        /// <param name="QueryPlatform">查询平台，App或者CRM</param>
        /// <param name="Page">页码</param>
        /// <param name="Search">搜索功能</param>
        /// <returns></returns>
        public string GetWorkServerGoods(string QueryPlatform, int Page, string Search)
        {
            // QueryPlatform is forwarded as given. Its accepted values are handled by the business
            // call.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetWorkServerGoods(QueryPlatform,Page,Search)
            });
        }
        /// <summary>
        /// 删除工单
        /// </summary>
        /// <param name="FUserID">当前登录人</param>
        /// <param name="FID">工单id</param>
        /// <returns></returns>
        public string RemoveWorkServer(int FUserID, string FID)
        {
            // Exact "OK" maps to ok. Other replies are shown to the user via showMessage.
            string result = _public.RemoveWorkServer(FUserID, FID);

            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }
        #endregion

        #region 重复数据
        /// <summary>
        /// 查询重复数据
        /// </summary>
        /// <param name="FBillID">表ID</param>
        /// <param name="FUserID">登录人</param>
        /// <param name="Page">页码</param>
        /// <param name="Limit"></param>
        /// <param name="Search">搜索条件</param>
        /// <returns></returns>
        public string QueryRepeatData(int FBillID, int FUserID, int Page, int Limit, string Search)
        {
            // Fixed-ok envelope around the duplicate-data query.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.QueryRepeatData(FBillID, FUserID, Page,Limit, Search)
            });
        }


        #endregion

        #region 全局行内搜索
        /// <summary>
        /// 全局行内搜索
        /// </summary> 
        /// <param name="FBillID"></param>
        /// <param name="FUserID"></param>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <param name="Search"></param>
        /// <returns></returns>
        public string OverallSearch(int FBillID, int FUserID, int Page, int Limit, string Search)
        {
            // Fixed-ok envelope. Search is forwarded without changes.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.OverallSearch(FBillID, FUserID, Page, Limit, Search)
            });
        }

        #endregion

        #region 方案分配
        /// <summary>
        /// 获取方案管理列表
        /// </summary>
        /// <param name="FID">方案分组ID</param>
        /// <param name="Page"></param>
        /// <param name="Search"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        public string GetServerPlanList(int FID, int Page, string Search, int Limit)
        {
            // Fixed-ok envelope around a paged plan list.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetServerPlanList(FID, Page, Search, Limit)
            });
        }

        /// <summary>
        /// 查询一条方案管理数据
        /// </summary>
        /// <param name="FID">方案ID</param>
        /// <returns></returns>
        public string GetOneServerPlan(int FID)
        {
            // Fixed-ok envelope around a single plan.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetOneServerPlan(FID)
            });
        }
        /// <summary>
        /// 方案分配操作
        /// </summary> 
        /// <param name="FUserID">操作人</param>
        /// <param name="ChageReqStatus">触发状态：保存:Save，提交审批:Audit，审批通过:Approval，取消执行:Cancel，标记:Login</param>
        /// <param name="Data">方案数据</param>
        /// <param name="FID">修改时ID，新增是0</param>
        /// <param name="SubmitType">编辑还是新建</param>
        /// <returns></returns>
        public string SubmitServerPlan(int FUserID, string ChageReqStatus, string Data, int FID, string SubmitType)
        {

            // The result is read as a number when it parses as one, using the same scheme as
            // WriteDynamic.
            string result = _public.SubmitServerPlan(FUserID, ChageReqStatus, Data, FID, SubmitType);

            try
            {
                // A positive number gives ok, and 0 or a negative value gives showMessage. In both
                // cases the raw result is kept in Result, unlike WriteDynamic, which substitutes
                // fixed texts. Example: "12" gives ok with Result "12".
                return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
                {
                    Code = Convert.ToInt32(result) > 0 ? "ok" : "showMessage",
                    Result = result
                });
            }
            catch (Exception)
            {
                // Non-numeric or out-of-range results fall here and go back unchanged with
                // showMessage.
                return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
                {
                    Code = "showMessage",
                    Result = result
                });

            }
        }
        /// <summary>
        /// 确认方案分配
        /// </summary>
        /// <param name="FID">方案ID，批量确认则是FID数据</param>
        /// <param name="FWorkServiceID">工单ID</param>
        /// <param name="FUserID">确认人</param>
        /// <returns></returns>
        public string ConfirmServerPlan(string FID, string FWorkServiceID, int FUserID)
        {
            // FID may hold a batch of IDs. Success is the exact "OK".
            string result = _public.ConfirmServerPlan( FID,  FWorkServiceID,  FUserID);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
      
        }
        /// <summary>
        /// 方案取消审核
        /// </summary>
        /// <param name="FID">方案ID，批量确认则是FID数据</param>
        /// <param name="FWorkServiceID">工单ID</param>
        /// <param name="FUserID">取消审核人</param>
        /// <returns></returns>
        public string CancelServerPlan(string FID, string FWorkServiceID, int FUserID)
        {

            // Same envelope rule as ConfirmServerPlan.
            string result = _public.CancelServerPlan(FID, FWorkServiceID, FUserID);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });

        }
        /// <summary>
        /// 删除方案
        /// </summary>
        /// <param name="FUserID">删除人</param>
        /// <param name="FEntryID">方案ID，可用||隔开进行批量删除</param>
        /// <param name="FWorkServiceID">工单ID</param>
        /// <returns></returns>
        public string DeleteServerPlan(int FUserID, string FEntryID, int FWorkServiceID)
        {
            // FEntryID may hold several IDs. Only the exact "OK" is treated as success.
            string result = _public.DeleteServerPlan(FUserID, FEntryID, FWorkServiceID);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });

        }
        /// <summary>
        /// 提交月度客户分析
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        public string SureWorkServer(int FUserID, int FID,string Type)
        {
            // Type is forwarded unchanged, and exact "OK" maps to ok.
            string result = _public.SureWorkServer(FUserID, FID,Type);
           
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }
        #endregion

        #region 服务派发
        /// <summary>
        /// 更改服务类型（报备、分析、方案、派发）
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <param name="Type">操作类型：Report，报备.Analyze，分析.Plan，方案.Dispatch，派发</param>
        /// <param name="ServiceCompany">服务公司</param>
        /// <param name="ServiceUser">服务人员</param>
        /// <returns></returns>
        public string UpdateServiceType(int FUserID, int FID, string Type, string ServiceCompany, string ServiceUser)
        {
            // Type selects one of the service steps inside the business call. Any reply other than
            // "OK" is shown via showMessage.
            string result = _public.UpdateServiceType(FUserID, FID, Type, ServiceCompany, ServiceUser);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }


        #endregion

        #region 服务备案
        /// <summary>
        /// 更新服务备案内容
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID">报备ID</param>
        /// <param name="Content">备案内容</param>
        /// <param name="ImagePaths">图片路径</param>
        /// <returns></returns>
        public string UpdateServiceDispatch(int FUserID, int FID, int Type, string Content, string ImagePaths)
        {
            // The result is interpreted as a number when possible, as in SubmitServerPlan.
            string result = _public.UpdateServiceDispatch(FUserID, FID, Type, Content, ImagePaths);

            try
            {
                // A positive number gives ok, and 0 or a negative value gives showMessage, with
                // the raw result kept in both cases.
                return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
                {
                    Code = Convert.ToInt32(result) > 0 ? "ok" : "showMessage",
                    Result = result
                });
            }
            catch (Exception)
            {
                // A non-numeric reply is returned as is with showMessage.
                return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
                {
                    Code = "showMessage",
                    Result = result
                });

            }
        }
        /// <summary>
        /// 获取服务备案内容
        /// </summary>
        /// <param name="FID">报备ID</param>
        /// <returns></returns>
        public string GetServiceDispatch(int FID, int Type)
        {
            // Fixed-ok envelope around the record lookup for the given FID and Type.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetServiceDispatch(FID, Type)
            });
        }

        #endregion

        /// <summary>
        /// 完成服务
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        public string StatementWorkServer(int FUserID, string FID)
        {
            // FID is a string and may carry more than one ID if the business call accepts that.
            // Exact "OK" maps to ok.
            string result = _public.StatementWorkServer(FUserID, FID);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }

        /// <summary>
        /// 图片上传安全性内容检测
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public string ImgSecCheck(Stream file)
        {
            // Returns the checker's own envelope serialized directly. No extra ApiResult is built
            // here, so the reply has the same shape the upload methods return on rejection.
            return DorveLio.Help.JsonHelper.ToJson(_public.ImgSecCheck(file));
        }

        /// <summary>
        /// 文本安全性内容检测
        /// </summary>
        /// <param name="Str"></param>
        /// <returns></returns>
        public string TextSecCheck(string Str)
        {
            // Same direct serialization of the checker's envelope as the image check.
            return DorveLio.Help.JsonHelper.ToJson(_public.TextSecCheck(Str));
        }
        /// <summary>
        /// 判断是否有服务中心按钮操作权限
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FType">Plan及Analyze</param>
        /// <returns></returns>
        public string IsHave_WorkServer_BtnJurisdiction(int FUserID,string FType)
        {
            // Fixed-ok envelope, so the permission answer is carried only in Result.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.IsHave_WorkServer_BtnJurisdiction( FUserID, FType)
            });
        }
        #endregion
        #region 方案制定 -定位点位管理
        /// <summary>
        /// 添加或修改坐标
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public string SubmitLocationPoint(string Data, int FUserID)
        {
            // Data is a JSON string forwarded unparsed. Exact "OK" maps to ok.
            string result = _public.SubmitLocationPoint(Data, FUserID);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }
        /// <summary>
        /// 删除坐标点位
        /// </summary>
        /// <param name="FID">点位FID集合</param>
        /// <param name="FUserID">操作人</param>
        /// <param name="FObjectID">对象ID</param>
        /// <param name="FBillID">表ID</param>
        /// <returns></returns>
        public string RemoveLocationPoint(string FID, int FUserID, int FObjectID, int FBillID)
        {
            // Exact "OK" maps to ok; other replies are shown via showMessage.
            string result = _public.RemoveLocationPoint(FID, FUserID, FObjectID, FBillID);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }
        /// <summary>
        /// 法禁用点位
        /// </summary>
        /// <param name="Type">操作：FStartUsing启用,FStopUsing禁用</param>
        /// <param name="FID">点位FID集合</param>
        /// <param name="FUserID">操作人</param>
        /// <param name="FObjectID">对象ID</param>
        /// <param name="FBillID">表ID</param>
        /// <returns></returns>
        public string BanLocationPoint(string Type, string FID, int FUserID, int FObjectID, int FBillID)
        {
            // Type chooses enable or disable in the business call. The envelope follows the
            // exact-"OK" rule.
            string result = _public.BanLocationPoint( Type,  FID,  FUserID,  FObjectID,  FBillID);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }
        /// <summary>
        /// 获取点位列表或搜索列表（绘制表格）
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="FBillID"></param>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        public string GetLocationPointTable(int FID, int FBillID, int Page, int Limit)
        {
            // Fixed-ok envelope around one page of points.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result =  _public.GetLocationPointTable(FID, FBillID, Page,Limit)
            });
        }
        /// <summary>
        /// 获取各种类型对应的非BOSS点位
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="FBillID"></param>
        /// <returns></returns>
        public string GetAllLocationPoint(int FID, int FBillID)
        {
            // Fixed-ok envelope with no paging, so the business call decides how many points
            // return.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetAllLocationPoint( FID,FBillID)
            });
        }
        #endregion


        #region 渠道部-服务对象映射界面
        /// <summary>
        /// 判断是否有相应的按钮权限
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FBillID"></param>
        /// <param name="BtnName"></param>
        /// <returns></returns>
        public string IsHaveButtomPower(int FUserID, int FBillID, string BtnName)
        {
            // The permission answer is fetched first, for every button name.
            string result = _public.IsHaveButtomPower(FUserID, FBillID, BtnName);
            // For the "新建" button, Code is always ok and the answer is carried only in Result for
            // the client to read. Every other button uses the exact-"OK" rule below.
            if (BtnName=="新建")
            {
                return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
                {
                    Code = "ok",
                    Result = result
                });
            }
            // Non-"新建" buttons: exact "OK" gives ok, and any other text gives showMessage with
            // that text.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = result == "OK" ? "ok" : "showMessage",
                Result = result
            });
        }
        #endregion
        #region 操作日志
        /// <summary>
        /// Returns one page of operation log entries for a record of a given table, inside a
        /// fixed-ok envelope.
        /// </summary>
        public string OperationLogList(int FBillID, string ObjectID, int Page, int Limit)
        {
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.OperationLogList( FBillID,  ObjectID,  Page,  Limit)
            });
        }

        /// <summary>
        /// 插入登录日志
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="Data"></param>
        public void InsertLoginLog(int FUserID, string Data)
        {
            // Returns nothing, so the caller receives no indication of whether the log entry was
            // written. Any exception from the business call propagates.
            _public.InsertLoginLog(FUserID, Data);
        }
        /// <summary>
        /// 获取登录日志
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        public string LoginLogList(int FUserID, int Page, int Limit)
        {
            // Fixed-ok envelope around one page of login entries.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.LoginLogList(FUserID, Page, Limit)
            });
        }
        #endregion
        #region 大客户管理（工服配系统使用）

        /// <summary>
        /// 获取工服配大客户管理下的公司列表
        /// </summary>
        /// <returns></returns>
        public string GetCompanyList()
        {
            // Fixed-ok envelope with no arguments.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetCompanyList()
            });
        }
        /// <summary>
        /// 大客户人员管理界面
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <param name="Search"></param>
        /// <param name="FCompany"></param>
        /// <returns></returns>
        public string GetCompanyUserList(int Page, int Limit, string Search, int FCompany)
        {
            // Fixed-ok envelope. FCompany filters by company ID inside the business call.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetCompanyUserList(Page, Limit, Search, FCompany)
            });
        }
        /// <summary>
        /// 添加大客户标记人员数据
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="CodeID"></param>
        /// <returns></returns>
        public string InsertWorkServerCode(int FID, string CodeID,int FUserID)
        {
            // Exact "OK" maps to ok. Any other reply is returned with showMessage.
            string reuslt = _public.InsertWorkServerCode(FID, CodeID, FUserID);
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code =reuslt=="OK"? "ok":"showMessage",
                Result = reuslt
            });
 
        }
        #endregion

        #region 默认点位设置
        /// <summary>
        /// 执行新建客户，人员时候去保存地址的默认点位
        /// </summary>
        /// <param name="FObject"></param>
        /// <param name="FBillID"></param>
        /// <param name="Address"></param>
        /// <param name="Region"></param>
        public void InsertDefaultPoint(int FObject, int FBillID, string Address, string Region)
        {
            // Void, like InsertLoginLog, so callers get no status back, and exceptions from the
            // business call propagate.
            _public.InsertDefaultPoint(FObject, FBillID, Address, Region);
        }
        #endregion

        /// <summary>
        /// 获取表字段对应信息 用于界面添加字段展示
        /// </summary>
        /// <param name="FBillID"></param>
        /// <returns></returns>
        public string GetBillField(int FBillID)
        {
            // Fixed-ok envelope around the field description for one table.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetBillField(FBillID)
            });
        }

        /// <summary>
        /// 查询某个用户的兼职部门信息
        /// </summary>
        /// <returns></returns>
        public string QueryUserMultiDept(int FUserID)
        {
            // Fixed-ok envelope.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.QueryUserMultiDept(FUserID)
            });
        }

        /// <summary>
        /// 获取商机编号、商机名称下拉框数据
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="Search"></param>
        /// <returns></returns>
        public string GetBusinessData(string FUserID, string Search)
        {
            // Serializes GetBusinessData's return value directly, without an ApiResult built here,
            // so this reply's shape is whatever that method returns.
            return DorveLio.Help.JsonHelper.ToJson(_public.GetBusinessData( FUserID,Search));
        }
        /// <summary>
        /// 系统市场:点击升级获取到表单商机默认值
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FCustName"></param>
        /// <param name="FObjectID"></param>
        /// <param name="FBusinessID"></param>
        /// <param name="FBillID"></param>
        /// <returns></returns>
        public string GetSystemBusinessData(string FUserID, string FCustName,string FObjectID,string FBusinessID,int FBillID)
        {
            // Fixed-ok envelope. FObjectID and FBusinessID stay strings.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetSystemBusinessData(FUserID,FCustName,FObjectID,FBusinessID, FBillID)
            });
        }

        /// <summary>
        /// 保存时向 关联商机信息表（客户|线索|商机）插入表
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="BusinessData">存储JSON数据 用于获取当前客户||线索的编号,名称 </param>
        /// <returns></returns>
        public string InsterBusiness(string FID, string BusinessData, int FBillID)
        {
            // Fixed-ok envelope. BusinessData is a JSON string forwarded without parsing.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.InsterBusiness(FID, BusinessData,FBillID)
            });
        }
        /// <summary>
        /// 点击升级获取数据时候判断是否与原商机关联  不关联则删除
        /// </summary>
        /// <param name="FID"></param>
        /// <returns></returns>
        public string CheckedChangeSale(string FID)
        {
            // Fixed-ok envelope, so the outcome of the link check is visible only in Result.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.CheckedChangeSale(FID)
            });
        }

        /// <summary>
        /// 点击升级获取数据时候判断是否与原商机关联  不关联则删除
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="FUserID">登录人</param>
        /// <returns></returns>
        public string SaleToContact(string FID,string FUserID)
        {
            // Fixed-ok envelope around the conversion call.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.SaleToContact(FID, FUserID)
            });
        }
        /// <summary>
        /// 查询重复数据
        /// </summary>
        /// <param name="FUserID">登录人</param>
        /// <param name="FCompanyName">线索名称</param>
        /// <param name="FMobilePhone">手机号码</param>
        /// <returns></returns>
        public string QuerySaleRepeatData(int FUserID, string FCompanyName, string FMobilePhone)
        {
            // Fixed-ok envelope. Name and phone are forwarded as given for the duplicate check.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.QuerySaleRepeatData(FUserID,FCompanyName,FMobilePhone)
            });
        }

        /// <summary>
        /// 修改客户信息中商机苗头
        /// </summary>
        /// <param name="FCustID"></param>
        /// <param name="FUserID"></param>
        /// <param name="FBusinessOpportunityID"></param>
        /// <param name="FBusinessOpportunityContactID"></param>
        /// <returns></returns>
        public string UpdateCustomerOpportunity(string FCustID, string FUserID, string FBusinessOpportunityID, string FBusinessOpportunityContactID)
        {
            // Fixed-ok envelope. All four IDs are strings and are forwarded unconverted.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.UpdateCustomerOpportunity(FCustID,FUserID,FBusinessOpportunityID,FBusinessOpportunityContactID)
            });
        }

        /// <summary>
        /// 获取团队成员角色
        /// </summary>
        /// <returns></returns>
        public string GetTeamRoleData()
        {
            // Fixed-ok envelope with no arguments.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetTeamRoleData()
            });
        }

        /// <summary>
        /// 查询某一个团队成员数据详情 用于修改
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public string GetOneTeamMember(string FBillID,string FID,string FUserID)
        {
            // Fixed-ok envelope. All three IDs are strings here.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetOneTeamMember(FBillID, FID, FUserID)
            });
        }

        /// <summary>
        /// 区域过滤下拉选择
        /// </summary>
        /// <returns></returns>
        public string GetCustAreaFilter()
        {
            // Fixed-ok envelope with no arguments.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetCustAreaFilter()
            });
        }

        /// <summary>
        /// 获取公海树形数据
        /// </summary> 
        /// <param name="FBillID"></param>
        /// <param name="FUserID"></param>
        /// <param name="QueryType"></param>
        /// <param name="IsShowManageSuperior">是否展示公海管理的下级数据</param>
        /// <param name="IsGetAlonePowerSea">是否获取单独赋权的公海数据（公海管理使用）</param>
        /// <returns></returns>
        public string GetSeaTreeData(int FBillID, int FUserID, string QueryType, bool IsShowManageSuperior, bool IsGetAlonePowerSea)
        {
            // The two bool flags are forwarded unchanged and shape which seas the tree contains.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetSeaTreeData( FBillID, FUserID, QueryType,  IsShowManageSuperior,  IsGetAlonePowerSea)
            });
        }

        /// <summary>
        /// 获取公海树形数据（客户、线索转移）
        /// </summary> 
        /// <param name="FBillID"></param>
        /// <param name="FUserID"></param>
        /// <param name="ObjectIDs"></param>
        /// <returns></returns>
        public string GetSeaTreeData_Transfer(int FBillID, int FUserID, string ObjectIDs)
        {
            // ObjectIDs is forwarded as one string for the transfer variant of the tree.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetSeaTreeData_Transfer(FBillID, FUserID, ObjectIDs)
            });
        }

        /// <summary>
        /// 获取公海树形数据（公海领取）
        /// </summary> 
        /// <param name="FBillID">查询数据用这个公海</param>
        /// <param name="FUserID"></param>
        /// <param name="ObjectIDs">判断这些值中有公海ID的 使其为选中状态</param>
        /// <returns></returns>
        public string GetSeaTreeData_Receive(int FBillID, int FUserID, string ObjectIDs)
        {
            // Same envelope as the transfer tree. ObjectIDs drives which nodes come back selected.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetSeaTreeData_Receive(FBillID, FUserID, ObjectIDs)
            });
        }
        /// <summary>
        ///获取人员组织树形
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FSeaID"></param>
        /// <returns></returns>
        public string GetUserGroupTreeData_Sea(int FBillID, string FSeaID)
        {
            // FSeaID is a string and is forwarded unchanged.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetUserGroupTreeData_Sea(FBillID, FSeaID)
            });
        }

        /// <summary>
        /// 避免客户点击多次出现同一组客户
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FIDs"></param>
        /// <returns></returns>
        public string CheckCustSeaTran(int FBillID, string FIDs)
        {
            // Fixed-ok envelope, so the check's verdict is carried only in Result.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.CheckCustSeaTran(FBillID, FIDs)
            });
        }

        /// <summary>
        /// 判断公海重复性
        /// </summary> 
        /// <param name="FName"></param>
        /// <param name="FBillID"></param>
        /// <returns></returns>
        public string SeaDuplicateNameJudge(string FName, int FBillID)
        {
            // Fixed-ok envelope. Whether the name is taken is reported inside Result, not through
            // Code.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.SeaDuplicateNameJudge(FName, FBillID)
            });
        }
        /// <summary>
        /// 记录查询
        /// </summary>
        /// <param name="Search"></param>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        public string RecordQuery(string Search, int Page, int Limit)
        {
            // Fixed-ok envelope around one page of records matching Search.
            return DorveLio.Help.JsonHelper.ToJson(new ApiResult()
            { 
                Code = "ok",
                Result = _public.RecordQuery(Search, Page, Limit)
            }); 
        }
    }
}
