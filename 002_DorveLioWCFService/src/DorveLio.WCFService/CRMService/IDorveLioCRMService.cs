using System;
using System.ServiceModel;
using System.Data;
using System.Collections.Generic;
using DorveLio.Module;



namespace DorveLio.WCFService.CRMService
{
    [ServiceContract]
    public interface IDorveLioCRMService
    {

        #region 基础资料

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="FName"></param>
        /// <param name="FPwd"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet UserLogin(string FName, string FPwd);

        /// <summary>
        /// 判断这个用户的企业版本是否为高级版，则判断是否集成商、品牌商、代理商
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        bool IsPowerCrm(int FUserID);

        /// <summary>
        /// 查询 说
        /// </summary>
        /// <param name="FBillID">说 ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetBillField(int FBillID);

        /// <summary>
        /// 查询合并界面配置信息
        /// </summary>
        /// <param name="FBillID">传入合并的模块ID</param>
        /// <returns></returns>
        [OperationContract]
        DataTable GetMergeBillField(int FBillID);

        /// <summary>
        /// 查询用户信息
        /// </summary>
        /// <param name="FUserID">用户ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetUserInfo(int FUserID);

        /// <summary>
        /// CustomerID is a string here, while QueryOneCustomer and the other single-customer
        /// queries take an int. Callers must format the ID as text for this call.
        /// </summary>
        [OperationContract]
        DataSet QueryCustOrg(string CustomerID);

        /// <summary>
        /// 修改个人基本资料
        /// </summary>
        /// <param name="FID">要修改的ID</param>
        /// <param name="FSex">性别</param>
        /// <param name="FHometown">家乡</param>
        /// <param name="FPosition">职位</param>
        /// <param name="FBirthday">生日</param>
        /// <param name="FEntryDate">加入公司时间</param>
        /// <param name="FMySelfInfo">今日自述</param>
        /// <param name="FExpertise">擅长</param>
        /// <param name="FPhone">电话号码</param>
        /// <param name="FHobby">爱好</param>
        /// <returns>返回 1 代表成功</returns>
        [OperationContract]
        int UpdateUserInfo(int FID, string FSex, string FHometown, string FPosition, DateTime FBirthday, DateTime FEntryDate,
                                    string FMySelfInfo, string FExpertise, string FPhone, string FHobby, string FName);

        /// <summary>
        /// 重置个人密码
        /// </summary>
        /// <param name="FID">要修改的ID</param>
        /// <param name="pwd">要修改为的密码</param>
        /// <returns>返回 1 代表成功</returns>
        [OperationContract]
        int UpdateUserPwd(int FID, string pwd, string OldPwd);

        /// <summary>
        /// 邮箱验证码
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataTable EmailVerify();

        /// <summary>
        /// 手机验证码
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataTable MobileVerify();

        /// <summary>
        /// 判断邮箱或手机号码是否已被占用
        /// </summary>
        /// <param name="FEmail">邮箱</param>
        /// <param name="FMobilePhone">手机 </param>
        /// <param name="Type">判断类型 1 邮箱 2手机</param>
        /// <returns>占用返回用户名称，不占用返回字符串类型的0</returns>
        [OperationContract]
        string NumberOccupation(string FEmail, string FMobilePhone, string Type);

        /// <summary>
        /// 绑定信息
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="Email"></param>
        /// <param name="Phone"></param>
        /// <param name="Type">1 邮箱 2手机</param>
        /// <returns></returns>
        [OperationContract]
        int BindingInfo(int FID, string Email, string Phone, string Type);

        /// <summary>
        /// 解除绑定
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        [OperationContract]
        int ReleaseInfo(int FID, string Type);

        /// <summary>
        /// 修改个人头像
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="Url"></param>
        /// <returns></returns>
        [OperationContract]
        int UpdateUserPicture(int FID, string Url);
        #endregion

        #region CRM工作圈

        /// <summary>
        /// 查询工作圈
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="pageindex"></param>
        /// <param name="QueryType">1 查询赞 2 查询评论 3 查询 </param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryWorkCircle(int FID, int pageindex, string QueryType, int ThirdManID, string Search = null, int FType = 0, int FVisitType = 0, int FvisitObject = 0, int limit = 10);

        /// <summary>
        /// Takes the same FUserID viewer argument as QueryWorkCircle, but for a single
        /// FWorkCircleID rather than a page.
        /// </summary>
        [OperationContract]
        DataSet QueryOneWorkCircle(int FWorkCircleID, int FUserID);

        /// <summary>
        /// 发布工作圈
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="Content"></param>
        /// <param name="ImagePaths"></param>
        /// <returns></returns>
        [OperationContract]
        string ReleaseWorkCircle(int FID, string Content, string ImagePaths, crm_EnclosurePath[] elist, string AtUserID, string FFromPort = "浏览器",
            int OpenType = 0, int FType = 0, int FVisitType = 0, int FvisitObject = 0
        , string FLongitude = null, string FLatitude = null
            , string choiceAddressTitle = null, string FNeeds = null, string FLocationPoint = null);

        /// <summary>
        /// 赞
        /// </summary>
        /// <param name="FWorkCircleID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        string Fabulous(int FWorkCircleID, int FUserID);

        /// <summary>
        /// 评论
        /// </summary>
        /// <param name="FWorkCircleID"></param>
        /// <param name="FUserID"></param>
        /// <param name="Content"></param>
        /// <returns></returns>
        [OperationContract]
        string Comment(int FWorkCircleID, int FUserID, string Content, int FReplyID, int FReplyUserID, string CommentType);

        /// <summary>
        /// 收藏功能
        /// </summary>
        /// <param name="FWorkCircleID"></param>
        /// <param name="FUserID"></param>
        /// <param name="Type">0 无操作 1 是添加操作 2是移除操作</param>
        /// <returns></returns>
        [OperationContract]
        int Collection(int FWorkCircleID, int FUserID, string Type);

        /// <summary>
        /// 查询个人主页基本信息【拥有 发布量】 【关注量】 【被关注量】
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="ThirdManID">外界传入我查询的用户ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryMyIndexInfo(int FUserID, int ThirdManID);

        /// <summary>
        /// 删除评论
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FWorkCircleID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        [OperationContract]
        string DeleteComment(int FUserID, int FWorkCircleID, int FID);

        /// <summary>
        /// 查询粉丝或关注列表
        /// </summary>
        /// <param name="FUserID">当前查询操作的用户ID</param>
        /// <param name="QueryUserID">传入查询的ID</param>
        /// <param name="Type">1 关注 2 粉丝</param>
        /// <param name="pageindex"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryFansOrFollow(int FUserID, int QueryUserID, string Type, int pageindex);

        /// <summary>
        /// 取消关注或拒绝关注
        /// </summary>
        /// <param name="FUserID">当前登录人的ID</param>
        /// <param name="FollowUserID">取消对谁的关注</param>
        /// <returns></returns>
        [OperationContract]
        int DeleteFollow(int FUserID, int FollowUserID);

        /// <summary>
        /// 添加关注
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FollowUserID"></param>
        /// <returns></returns>
        [OperationContract]
        int AddFollow(int FUserID, int FollowUserID);

        /// <summary>
        /// 删除工作圈
        /// </summary>
        /// <param name="FWorkCircleID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        string DeleteWorkCircle(string FWorkCircleID, int FUserID);

        /// <summary>
        /// @的数据
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataSet GetAtData();

        #endregion







        #region "客户管理"
        /// <summary>
        /// 获取 客户 查询条件下拉列表数据
        /// </summary>
        /// <param name="QueryType">字段名称,查询那几个字段</param>
        /// <returns></returns> 
        [OperationContract]
        DataSet Get_e_customer_SelectData(string[] QueryType);

        /// <summary>
        /// 获取区域信息
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataSet GetAreaData();

        /// <summary>
        /// 查询客户列表
        /// </summary>
        /// <param name="FKuai">加载视图 字段头标题</param>
        /// <param name="Search">搜索</param>
        /// <param name="FUserID">当前登录用户</param>
        /// <param name="Limit">分页</param>
        /// <param name="Page">当前分页数量</param>
        /// <param name="Filter">过滤</param>
        /// <returns></returns>
        [OperationContract]
        DataSet CustomerPageLoad(int FKuai, string Search, int FUserID, int Page, int Limit, string Filter);

        /// <summary>
        /// 客户操作入口
        /// </summary>
        /// <param name="action">操作类型（insert、update）</param>
        /// <param name="Data">操作参数</param>
        /// <param name="CustomerID">操作对象ID</param>
        /// <param name="FUserID">操作用户ID</param>
        /// <param name="FromPage">来源</param>
        /// <returns></returns>
        [OperationContract]
        object OperationOneCustomer(string action, string Data, int CustomerID, int FUserID, string FromPage);

        /// <summary>
        /// 获取单个客户信息
        /// </summary>
        /// <param name="CustomerID">客户ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryOneCustomer(int CustomerID);

        /// <summary>
        /// 获取单个客户信息，大客户模块所属客户界面使用
        /// </summary>
        /// <param name="CustomerID">客户ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryOneBigCustomer(int CustomerID);

        /// <summary>
        /// Same argument as QueryOneBigCustomer above. Both operations can be called for the same
        /// customer.
        /// </summary>
        [OperationContract]
        DataSet QueryOneBigCustomer_rank(int CustomerID);

        /// <summary>
        /// 查询小组成员
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryWOTTeamMembers(int CustomerID);

        /// <summary>
        /// 客户关联业务机会
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet Querychannelrecord(int CustomerID, string bytheway, string key, int FUserID);

        /// <summary>
        /// 查询合作伙伴（客户方项目）
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryWOTprojectId(int CustomerID);

        /// <summary>
        /// 查询合作伙伴（客户方负责人）
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryWOTDirector(int CustomerID);

        /// <summary>
        /// 客户关联市场活动（品牌方授权营销）
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet Querychannelbrand(int CustomerID, string bytheway);

        /// <summary>
        /// 客户关联吸引关注活动（客户方关联营销）
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet Querycluetable(int CustomerID, string bytheway, string key);

        /// <summary>
        /// 客户关联售前服务
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QuerytableSelect(int CustomerID, string bytheway, string keyword, int page, int limit, int FUserID);

        /// <summary>
        /// 查询当前渠道的供货渠道（客户方客户）或供货品牌（品牌方客户）
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet Querychannelpeople(int CustomerID);

        /// <summary>
        /// 查询助销客户、商机、核心人员
        /// </summary>
        /// <param name="Condition">查询项</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryAssistName(string[] Condition);

        #endregion

        #region 联系人

        /// <summary>
        /// 查询未确认联系人队列
        /// </summary>
        /// <param name="Search"></param>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <param name="Filter"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryNoOwnerContact(string Search, int Page, int Limit, string Filter);

        /// <summary>
        /// 联系人表格数据
        /// </summary>
        /// <param name="FKuai">视图对象ID</param>
        /// <param name="Search">搜索</param>
        /// <param name="Page">分页数</param>
        /// <param name="Limit">限制数</param>
        /// <param name="Filter">类型</param>
        /// <param name="CustomerID">所属客户ID</param>
        /// <param name="User">登录用户ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryContactList(int FKuai, string Search, int Page, int Limit, string Filter, int CustomerID, int User);

        /// <summary>
        /// 获取单个联系人的详细资料
        /// </summary>
        /// <param name="FEntryID">联系人ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryOneContact(int FEntryID);

        /// <summary>
        /// 操作单个联系人（添加、修改）
        /// </summary>
        /// <param name="_action">操作类型add或update</param>
        /// <param name="ContactID">操作对象ID</param>
        /// <param name="FUserID">操作人</param>
        /// <param name="Data">操作数据</param>
        /// <returns></returns>
        [OperationContract]
        string OperationOneContact(string _action, int ContactID, int FUserID, string Data);

        /// <summary>
        /// 删除联系人（可批量）
        /// </summary>
        /// <param name="ContactID">联系人ID</param>
        /// <param name="FUserID">当前操作人</param>
        /// <returns></returns>
        [OperationContract]
        string DeleteContact(string ContactID, int FUserID);

        #endregion

        #region 回退 与 转交
        /// <summary>
        /// Contact IDs come as one string, and the call has no IsContainContact-style options like
        /// ReplaceCustomerToUser. JudgeJurisdiction is the same flag taken by the team-member
        /// operations below.
        /// </summary>
        [OperationContract]
        string ReplacContactToUser(string Contact, int ActionUser, int FToUserID, string IsSaveTeam, bool JudgeJurisdiction);
        #endregion


        #region 公海客户操作

        /// <summary>
        /// 查询客户公海列表
        /// </summary>
        /// <param name="FKuai">视图头对象</param>
        /// <param name="Search">搜索值</param>
        /// <param name="Page">分页数量</param>
        /// <param name="Limit">限制</param>
        /// <param name="Filter">过滤条件</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QuerySeaList(int FKuai, string Search, int Page, int Limit, string Filter, int FUserID);

        /// <summary>
        /// 查询单个客户公海详情
        /// </summary>
        /// <param name="SeaID">视图ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryOneSea(int SeaID);

        /// <summary>
        /// 操作单个客户公海表（添加、修改）
        /// </summary>
        /// <param name="_action"></param>
        /// <param name="SeaID"></param>
        /// <param name="FUserID">操作人</param>
        /// <param name="Data">数据</param>
        /// <returns></returns>
        [OperationContract]
        object OperationOneSea(string _action, int SeaID, int FUserID, string Data);

        /// <summary>
        /// 删除客户公海，可批量
        /// </summary>
        /// <param name="SeaID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        string DeleteCustomerSea(string SeaID, int FUserID);
        #endregion


        #region 客户公述表客户公海记录放到公海中的远程公用方法

        /// <summary>
        /// 调用公海记录表查询
        /// </summary>
        /// <param name="Search"></param>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        [OperationContract(Action = "http://tempuri.org/IDorveLioCRMService/RecordQuery", ReplyAction = "http://tempuri.org/IDorveLioCRMService/RecordQueryResponse")]
        DataSet RecordQuery(string Search, int Page, int Limit);

        #endregion

        #region 客户公海客户操作代码

        /// <summary>
        /// 查询当前公海里的客户（我的客户、全部客户）
        /// </summary>
        /// <param name="Sea">公海ID</param>
        /// <param name="FUserID">操作人ID</param>
        /// <param name="Page">页数</param>
        /// <param name="Limit">限制</param>
        /// <param name="Filter">过滤</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryCustomerSeaList(int Sea, int FUserID, int Page, int Limit, string Filter, string Search);

        /// <summary>
        /// 查询客户公海名称
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryCustomerSeaName();

        /// <summary>
        /// 客户公海领取（无需审核）
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string ReceiveCustomer(string CustomerID, int FUserID);

        /// <summary>
        /// 退回客户至公海
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        string ReturnCustomer(string CustomerID, int FUserID, string Reason);

        /// <summary>
        /// 分配客户
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        string DistributionCustomer(string CustomerID, int FUserID, int ActionUser);

        /// <summary>
        /// 转移客户公海
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <param name="ActionUser"></param>
        /// <param name="TransferCustomerSea"></param>
        /// <returns></returns>
        [OperationContract]
        string TransferCustomer(string CustomerID, int ActionUser, int TransferCustomerSea);

        /// <summary>
        /// 回退转交
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <param name="ActionUser"></param>
        /// <param name="FToUserID"></param>
        /// <param name="IsSaveTeam"></param>
        /// <param name="IsContainContact"></param>
        /// <param name="IsSaveContactTeam"></param>
        /// <param name="IsContainSaleLead"></param>
        /// <param name="IsSaveSaleLeadTeam"></param>
        /// <returns></returns>
        [OperationContract]
        Dictionary<string, string> ReplaceCustomerToUser(string CustomerID, int ActionUser, int FToUserID,
            string IsSaveTeam, string IsContainContact, string IsSaveContactTeam, string IsContainSaleLead, string IsSaveSaleLeadTeam);
        #endregion

        #region 获取客户工作记录
        /// <summary>
        /// 客户工作记录
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryCustomerWorkCircle(int CustomerID,int pageIndex);
        #endregion

        #region 销售线索

        /// <summary>
        /// 查询用户队列
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <param name="Filter"></param>
        /// <param name="Search"></param>
        /// <param name="FCompany">公司编号 用户下钻</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryUsersList(int Page, int Limit, string Filter, string Search, string ExcludeUser, int FCompany);

        #region 公海客户操作

        /// <summary>
        /// 查询销售线索公海列表
        /// </summary>
        /// <param name="FKuai">视图头对象</param>
        /// <param name="Search">搜索值</param>
        /// <param name="Page">分页数量</param>
        /// <param name="Limit">限制</param>
        /// <param name="Filter">过滤条件</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QuerySaleLeadSeaList(int FKuai, string Search, int Page, int Limit, string Filter, int FUser);

        /// <summary>
        /// 查询单个客户公海详情
        /// </summary>
        /// <param name="LeadID">视图ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryOneSaleLeadSea(int LeadID);

        /// <summary>
        /// 操作单个客户公海表（添加、修改）
        /// </summary>
        /// <param name="_action"></param>
        /// <param name="LeadID"></param>
        /// <param name="FUserID">操作人</param>
        /// <param name="Data">数据</param>
        /// <returns></returns>
        [OperationContract]
        string OperationOneSaleLeadSea(string _action, int LeadID, int FUserID, string Data);

        /// <summary>
        /// 删除客户公海，可批量
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string DeleteSaleLeadSea(string SeaID, int FUser);
        #endregion

        #region 客户公海客户操作代码

        /// <summary>
        /// 查询当前公海里的客户（我的客户、全部客户）
        /// </summary>
        /// <param name="FUserID">操作人ID</param>
        /// <param name="Page">页数</param>
        /// <param name="Limit">限制</param>
        /// <param name="Filter">过滤</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QuerySaleLeadList(int FKuai, string Search, int FUserID, int Page, int Limit, string Filter);

        /// <summary>
        /// 查询单个客户公海详情
        /// </summary>
        /// <param name="LeadID">视图ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryOneSaleLead(int LeadID);

        /// <summary>
        /// 操作单个客户公海表（添加、修改）
        /// </summary>
        /// <param name="_action">操作类型（insert、update）</param>
        /// <param name="LeadID">操作对象ID</param>
        /// <param name="FUserID">操作人</param>
        /// <param name="Data">数据</param>
        /// <returns></returns>
        [OperationContract]
        string OperationOneSaleLead(string _action, int LeadID, int FUserID, string Data, string FormPage);

        /// <summary>
        /// 删除客户公海，可批量
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string DeleteSaleLead(string LeadID, int FUser);
        #endregion

        #region 客户公海客户操作代码

        /// <summary>
        /// 查询当前公海里的客户（我的客户、全部客户）
        /// </summary>
        /// <param name="Sea">公海ID</param>
        /// <param name="FUserID">操作人ID</param>
        /// <param name="Page">页数</param>
        /// <param name="Limit">限制</param>
        /// <param name="Filter">过滤</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QuerySaleLeadSeaLeadList(int Sea, int FUserID, int Page, int Limit, string Filter, string Search);

        /// <summary>
        /// 查询客户公海名称
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataSet QuerySaleLeadSeaLeadName();

        /// <summary>
        /// 客户公海领取（无需审核）
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataSet ReceiveSaleLead(string LeadID, int FUserID);

        /// <summary>
        /// 退回客户至公海
        /// </summary>
        /// <param name="LeadID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        string ReturnSaleLead(string LeadID, int FUserID, string Reason);

        /// <summary>
        /// 分配客户
        /// </summary>
        /// <param name="LeadID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        string DistributionSaleLead(string LeadID, int FUserID, int ActionUser);

        /// <summary>
        /// 转移客户公海
        /// </summary>
        /// <param name="LeadID"></param>
        /// <param name="ActionUser"></param>
        /// <param name="TransferSaleSea"></param>
        /// <returns></returns>
        [OperationContract]
        string TransferSaleLead(string LeadID, int ActionUser, int TransferSaleSea);

        /// <summary>
        /// 回退转交
        /// </summary>
        /// <param name="LeadID"></param>
        /// <param name="ActionUser"></param>
        /// <param name="FToUserID"></param>
        /// <param name="IsSaveTeam"></param>
        /// <returns></returns>
        [OperationContract]
        string ReplacSaleLeadToUser(string LeadID, int ActionUser, int FToUserID, string IsSaveTeam, bool JudgeJurisdiction);


        /// <summary>
        /// 获取转移公海信息
        /// </summary>
        /// <param name="Type"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetTransferSeaInfo(string Type);
        #endregion

        #endregion

        #region 转化方法
        /// <summary>
        /// The return type is object. A string, primitive or DataSet returned through it
        /// serializes. Any other runtime type must be a known type to the serializer, or the reply
        /// fails to serialize after the work has run.
        /// </summary>
        [OperationContract]
        object TransformationSaleLead(string Data, int FUserID, int Sale);
        #endregion

        #region 小组成员相关方法

        /// <summary>
        /// 查询客户小组
        /// </summary>
        /// <param name="CustomerID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryCustomerTeam(int CustomerID);

        /// <summary>
        /// 查询线索小组
        /// </summary>
        /// <param name="Sale"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QuerySaleLeadTeam(int Sale);

        /// <summary>
        /// 查询联系人小组
        /// </summary>
        /// <param name="EntryID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryContactTeam(int EntryID);


        /// <summary>
        /// 删除客户小组成员相关方法
        /// </summary>
        /// <param name="CustomerID">客户ID</param>
        /// <param name="Member">成员ID综合字符串，使用|分割</param>
        /// <param name="UserID">操作用户ID</param>
        /// <returns></returns>
        [OperationContract]
        string RemoveCustomerTeamMember(int CustomerID, string Member, int UserID, string Contact, string SaleLead);

        /// <summary>
        /// 删除联系人小组成员相关方法
        /// </summary>
        /// <param name="EntryID"></param>
        /// <param name="Member"></param>
        /// <param name="UserID"></param>
        [OperationContract]
        string RemoveContactTeamMember(string EntryID, string Member, int UserID,bool JudgeJurisdiction);

        /// <summary>
        /// 删除线索小组成员相关方法
        /// </summary>
        /// <param name="Sale">线索ID</param>
        /// <param name="TeamUserID">成员ID综合字符串，使用|分割 </param>
        /// <param name="UserID">操作用户ID</param>
        /// <returns></returns>
        [OperationContract]
        string RemoveSaleLeadTeamMember(int Sale, string TeamUserID, int UserID, bool JudgeJurisdiction);

        /// <summary>
        /// 添加客户成员相关方法
        /// </summary>
        /// <param name="Member">成员ID综合的字符串，使用,分割</param>
        /// <param name="ActionUser">操作用户ID</param>
        /// <param name="CustomerID">客户（所属公司ID）</param>
        /// <param name="AssignAuthority">客户分派权限</param>
        /// <param name="Contact">联系人（所属公司ID）</param>
        /// <param name="ContactAssignAuthority">联系人分派权限</param>
        /// <param name="SaleLead">线索（所属公司ID）</param>
        /// <param name="SaleLeadAssignAuthority">线索分派权限</param>
        /// <returns></returns>
        [OperationContract]
        Dictionary<string, string> AddCustomerTeamMember(string Member, int ActionUser, int CustomerID, int AssignAuthority,
            string Contact, int ContactAssignAuthority, string SaleLead, int SaleLeadAssignAuthority);

        /// <summary>
        /// 添加联系人成员相关方法
        /// </summary>
        /// <param name="Member">成员ID综合的字符串，使用,分割</param>
        /// <param name="ActionUser">操作用</param>
        /// <param name="EntryID">联系人ID</param>
        /// <param name="AssignAuthority">指派开关，权限</param>
        /// <returns></returns>
        [OperationContract]
        string AddContactTeamMember(string Member, int ActionUser, string EntryID, int AssignAuthority,bool JudgeJurisdiction);

        /// <summary>
        /// 添加线索小组成员
        /// </summary>
        /// <param name="Member">小组成员综合ID使用 | 隔开</param>
        /// <param name="ActionUser">添加用户</param>
        /// <param name="LeadID">线索ID</param>
        /// <param name="AssignAuthority">指派权限</param>
        /// <returns></returns>
        [OperationContract]
        string AddSaleLeadTeamMember(string Member, int ActionUser, int LeadID, int AssignAuthority,bool JudgeJurisdiction);

        /// <summary>
        /// 查询操作权限
        /// </summary>
        /// <param name="ID">需要判断的客户ID</param>
        /// <param name="ActionUser">需要判断的用户ID</param>
        /// <param name="QueryType">查询类型 Customer、Contact或SaleLead</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryActionJurisdiction(string ID, int ActionUser, string QueryType);

        /// <summary>
        /// 查询用户是否为管理员组
        /// </summary>
        /// <param name="User">用户ID</param>
        /// <returns></returns>
        [OperationContract]
        bool QueryIsAdministrators(int User);

        /// <summary>
        /// 管理员组ID
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        int QueryAdministratorsID();
        #endregion

        #region 放弃客户、销售线索、联系人
        /// <summary>
        /// 放弃客户
        /// </summary>
        /// <param name="CustomerID">客户ID</param>
        /// <returns></returns>
        [OperationContract]
        string DiscardCustomer(string CustomerID, int FUser);

        /// <summary>
        /// 放弃销售线索
        /// </summary>
        /// <param name="LeadID">销售线索ID</param>
        /// <returns></returns>
        [OperationContract]
        string DiscardSaleLead(string LeadID, int FUser);


        /// <summary>
        /// 放弃联系人
        /// </summary>
        /// <param name="ContactID"></param>
        /// <param name="FUser"></param>
        /// <returns></returns>
        [OperationContract]
        string DiscardContact(string ContactID, int FUser);
        #endregion

        #region 转发工作圈
        /// <summary>
        /// OpenType is an int here, as on ReleaseWorkCircle, where it defaults to 0.
        /// </summary>
        [OperationContract]
        string FForwardWorkCircle(int FUserID, int FWorkCircleID, string Content, int OpenType);
        #endregion

        #region 查询动态菜单项
        /// <summary>
        /// Returns the menu for one user only. The per-bill buttons come from QureUserMenuButton
        /// below.
        /// </summary>
        [OperationContract]
        DataSet QureUserMenu(int FUserID);
        /// <summary>
        /// Returns a string rather than a DataSet, so the button list is whatever text the
        /// implementation builds. Callers parse it on their side.
        /// </summary>
        [OperationContract]
        string QureUserMenuButton(int FUserID, int FBillID);
        #endregion

        #region 判断状态
        /// <summary>
        /// Table names travel as plain strings, so the contract itself does not restrict which
        /// names a caller can send. ID is a string, unlike the int IDs used by most single-object
        /// operations.
        /// </summary>
        [OperationContract]
        string IsBanAndPower(string FTableName, string TeamTableName, int FUserID, string ID);
        #endregion

        #region 界面功能


        #region 获取部门队列
        /// <summary>
        /// 获取部门队列
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryDeptList(string FUserID);

        /// <summary>
        /// 移交人部门队列
        ///  </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryToDeptList(string FUserID);
        #endregion
        #region 主体功能

        /// <summary>
        /// 查询赛选后分页数据
        /// </summary>
        /// <param name="FBillId"></param>
        /// <param name="FUserID"></param>
        /// <param name="FPage"></param>
        /// <param name="FLimit"></param>
        /// <param name="FSolutionSeaGroupID"></param>
        /// <param name="FKeyWord"></param>
        /// <param name="FOrderField"></param>
        /// <param name="FAscDesc"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetListData(int FBillId, int FUserID, int FPage, int FLimit, int FSolutionSeaGroupID, string FKeyWord, string FOrderField, string FAscDesc);

        /// <summary>
        /// 共享界面主体功能大部分都有，特殊的进行编码
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetOneData(int FBillID, int FID);



        #region 公海主干功能
        /// <summary>
        /// Takes the same FBillID and FUserID pair as GetListData. Its result is looked up by
        /// module and user, not by a single record.
        /// </summary>
        [OperationContract]
        DataSet GetSeaGroup(int FBillID, int FUserID);


        #endregion

        #endregion

        #region 按钮功能
        /// <param name="FBillID">模块ID</param>
        /// <param name="_action">操作名称</param>
        /// <returns></returns>
        [OperationContract]
        string ButtonMethod(int FBillID, string _action, int FUserID, string FIDs, string JsonData, int FDeptID = 0, int FToDeptID = 0);

        /// <summary>
        /// 公海按钮
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="_action"></param>
        /// <param name="FUserID"></param>
        /// <param name="FIDs"></param>
        /// <param name="JsonData"></param>
        /// <param name="FDeptID"></param>
        /// <param name="FToDeptID"></param>
        /// <returns></returns>
        [OperationContract]
        string Sea_ButtonMethod(int FBillID, string _action, int FUserID, string FIDs, string JsonData, int FDeptID = 0, int FToDeptID = 0);
        #endregion

        #region 通过时判断状态
        /// <summary>
        /// 判断状态不对不允许操作的方法
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FIDs"></param>
        /// <returns></returns>
        [OperationContract]
        string IsBanStatus(int FBillID, string FIDs);
        #endregion

        #region 判断那个所有按钮是否有权限
        /// <summary>
        /// 判断那个所有按钮是否有权限
        /// </summary>
        /// <param name="FBillID">模块ID</param>
        /// <param name="FUserID">用户ID</param>
        /// <param name="FIDs"></param>
        /// <param name="Type">用于标识是否要根据 FID和FFormID再次过滤，客户公海查询要</param>
        /// <returns></returns>
        [OperationContract]
        string IsBanAndButtonPower(int FBillID, int FUserID, string FIDs, string Type);


        #endregion

        #region 查询客户下的所有联系人信息
        /// <summary>
        /// FCustID is an int here but a long in GetWorkServerList and QueryCustProductUsage. A
        /// customer ID above int.MaxValue cannot be passed to this operation.
        /// </summary>
        [OperationContract]
        DataSet GetOneCustContactList(int FCustID, int PageIndex, int Limit);
        #endregion

        #region 公共功能

        #region 查询日志记录
        /// <summary>
        /// 查询日志记录
        /// </summary>
        /// <param name="FBillID">明细ID</param>
        /// <param name="FID">操作对象ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetOperationLog(int FBillID, int FID, int FPage, int FLimit);
        #endregion



        #region 查询打卡功能
        /// <summary>
        /// Only a user ID is sent. Nothing in the request names a record or a date.
        /// </summary>
        [OperationContract]
        DataSet QueryOpenType(int FUserID);
        #endregion



        #region 市场活动

        /// <summary>
        /// 查询树的数据
        /// </summary>
        /// <param name="DataType">类型</param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetUserGroupTreeData(string DataType);

        /// <summary>
        /// 查询所有记录类型
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataSet GetRecordType();

        /// <summary>
        /// 查询单个市场活动
        /// </summary>
        /// <param name="FID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryOneActivityRecord(int FID, int FUserID);
        #endregion
        #endregion
        #endregion


        #region 服务管理
        /// <summary>
        /// Paging and sort parameters follow the same order as GetListData. FOrderField and
        /// FAscDesc are free strings, so the contract does not check them against real columns or
        /// directions.
        /// </summary>
        [OperationContract]
        DataSet GetNotServerCustomer(int FUserID, int FPage, int FLimit, int FSolutionID, string FKeyWord, string FOrderField, string FAscDesc, int FID);

        /// <summary>
        /// Has the same paging, keyword and sort parameters as GetNotServerCustomer, but no user
        /// ID. The result therefore does not depend on who calls it.
        /// </summary>
        [OperationContract]
        DataSet GetDealerReferencesList(int FPage, int FLimit, string FKeyWord, string FOrderField, string FAscDesc);

        /// <summary>
        /// 查询服务订单列表
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <param name="Group"></param>
        /// <param name="KeyWord"></param>
        /// <param name="OrderField"></param>
        /// <param name="AscDesc"></param>
        /// <param name="FCustID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetWorkServerList(int FUserID, int Page, int Limit, int Group, string KeyWord, string OrderField, string AscDesc,long FCustID);

        /// <summary>
        /// 查询单个服务订单
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetOneWorkServerData(int FID, int FUserID);

        /// <summary>
        /// ApplyID is a long, while the other IDs in this group are ints. Callers must pass it as a
        /// 64-bit value.
        /// </summary>
        [OperationContract]
        DataSet GetCustomerList(int FUserID, string QueryPlatform, int Page, string Search, long ApplyID);

        /// <summary>
        /// QueryPlatform and Search are strings, and there is no Limit argument, unlike
        /// GetServerPlanList. The page size is fixed by the implementation.
        /// </summary>
        [OperationContract]
        DataSet GetWorkServerGoods(string QueryPlatform, int Page, string Search);

        /// <summary>
        /// 保存服务单
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="FSubmit"></param>
        /// <param name="SubmitType"></param>
        /// <param name="FID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        string SubmitWorkServer(string Data, string ImagePaths, string ProductData, string FSubmit, string SubmitType, int FID, int FUserID,string ServiceUser);

        /// <summary>
        /// 移除服务订单功能
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        [OperationContract]
        string RemoveWorkServer(int FUserID, string FID);

        /// <summary>
        /// Has exactly the same parameter list as OverallSearch below. Swapping the two calls still
        /// compiles, so check the operation name when editing callers.
        /// </summary>
        [OperationContract]
        DataSet QueryRepeatData(int FBillID, int FUserID, int Page, int Limit, string Search);

        /// <summary>
        /// Same signature as QueryRepeatData. Only the operation name separates the two on the
        /// wire.
        /// </summary>
        [OperationContract]
        DataSet OverallSearch(int FBillID, int FUserID, int Page, int Limit, string Search);

        /// <summary>
        /// 抢单更新服务人员和服务公司
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        [OperationContract]
        string SureWorkServer(int FUserID, int FID,string Type);

        /// <summary>
        /// 现场服务和线上服务转换功能,更新服务公司和服务人员
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <param name="Type"></param>
        /// <param name="ServiceCompany"></param>
        /// <param name="ServiceUser"></param>
        /// <returns></returns>
        [OperationContract]
        string UpdateServiceType(int FUserID, int FID, string Type, string ServiceCompany,string ServiceUser);

        /// <summary>
        /// 开始服务和结束服务
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        [OperationContract]
        string UpdateServiceDispatch(int FUserID, int FID,int Type, string Content, string ImagePaths);

        /// <summary>
        /// Type is an int here, as in UpdateServiceDispatch. SureWorkServer and UpdateServiceType
        /// take Type as a string.
        /// </summary>
        [OperationContract]
        DataSet GetServiceDispatch(int FID,int Type);

        /// <summary>
        /// FID is a string, so one call can carry more than one ID in the same style as
        /// RemoveWorkServer.
        /// </summary>
        [OperationContract]
        string StatementWorkServer(int FUserID, string FID);

        /// <summary>
        /// 查询抢单和派单按钮功能权限
        /// </summary>
        /// <param name="FType"></param>
        /// <returns></returns>
        [OperationContract]
        string IsHave_WorkServer_BtnJurisdiction(int FUserID,string FType);

        /// <summary>
        /// 查询服务计划
        ///  </summary>
        /// <param name="FID"></param>
        /// <param name="Page"></param>
        /// <param name="Search"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetServerPlanList(int FID, int Page, string Search,int Limit);

        /// <summary>
        /// 查询单个服务计划
        /// </summary>
        /// <param name="FID"></param>
        /// <returns></returns>
        [OperationContract]
        DataTable GetOneServerPlan(int FID);
        /// <summary>
        /// 提交服务计划
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="ChageReqStatus"></param>
        /// <param name="Data"></param>
        /// <param name="FID"></param>
        /// <param name="SubmitType"></param>
        /// <returns></returns>
        [OperationContract]
        string SubmitServerPlan(int FUserID, string ChageReqStatus, string Data,int FID, string SubmitType);
 
        /// <summary>
        /// Argument order is FID, FWorkServiceID, then FUserID, the same as CancelServerPlan. Both
        /// IDs are strings.
        /// </summary>
        [OperationContract]
        string ConfirmServerPlan(string FID, string FWorkServiceID, int FUserID);

        /// <summary>
        /// Same argument order and types as ConfirmServerPlan.
        /// </summary>
        [OperationContract]
        string CancelServerPlan(string FID,string FWorkServiceID, int FUserID);

        /// <summary>
        /// Argument order differs from ConfirmServerPlan and CancelServerPlan. FUserID comes first,
        /// and FWorkServiceID is an int rather than a string.
        /// </summary>
        [OperationContract]
        string DeleteServerPlan(int FUserID,string FEntryID, int FWorkServiceID);

        #region 服务评价
        /// <summary>
        /// 保存服务评价
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="ImagePaths"></param>
        /// <returns></returns>
        [OperationContract]
        string SubmitWorkServerComment(int FWorkServerID, string Data, string ImagePaths);

        /// <summary>
        /// 获取服务评价
        /// </summary>
        /// <param name="FID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet Comment_GetWorkServerData(int FID);
        #endregion
        #endregion

        #region 拜访管理

        /// <summary>
        /// 提交位置点
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        string SubmitLocationPoint(string Data, int FUserID);

        /// <summary>
        /// 移除位置点
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        string RemoveLocationPoint(string FID, int FUserID, int FObjectID, int FBillID);

        /// <summary>
        /// 禁用功能
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="FID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        string BanLocationPoint(string Type, string FID, int FUserID, int FObjectID, int FBillID);

        /// <summary>
        /// 查询位置点列表
        /// </summary>
        /// <param name="FID"></param>
        /// <param name="FBillID"></param>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetLocationPointTable(int FID, int FBillID, int Page, int Limit);
        #endregion

        
        #region 系统管理
        /// <summary>
        /// 判断界面按钮是否有权限
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FBillID"></param>
        /// <param name="BtnName"></param>
        /// <returns></returns>
        [OperationContract]
        string IsHaveButtomPower(int FUserID, int FBillID, string BtnName);

        /// <summary>
        /// 登录日志列表
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataSet OperationLogList(int FBillID,string ObjectID, int Page, int Limit);

        /// <summary>
        /// 插入登录日志
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="Data"></param>
        [OperationContract]
        void InsertLoginLog(int FUserID, string Data);

        /// <summary>
        /// WEB 登录日志列表
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet LoginLogList(int FUserID,int Page,int Limit);

        /// <summary>
        /// 获取允许使用APP的公司
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataSet GetCompanyList();

        /// <summary>
        /// 获取公司员工
        /// </summary>
        /// <param name="Page"></param>
        /// <param name="Limit"></param>
        /// <param name="Search"></param>
        /// <param name="FCompany"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetCompanyUserList(int Page,int Limit,string Search,int FCompany);
        #endregion

        #region 二维码处理
        /// <summary>
        /// Only checks the code for the given FID. No user ID is sent.
        /// </summary>
        [OperationContract]
        string WorkServerCodeEffective(int FID, string CodeID);

        /// <summary>
        /// Same FID and CodeID pair as WorkServerCodeEffective, plus the acting user. Callers
        /// usually check the code with that operation first, if they need to.
        /// </summary>
        [OperationContract]
        string InsertWorkServerCode(int FID, string CodeID,int FUserID);
        #endregion


        #region 测试用的方法
        /// <summary>
        /// Marked OperationContract like the rest, so it is published in the contract and reachable
        /// by any client of this endpoint. Removing it changes the contract that generated proxies
        /// are built from.
        /// </summary>
        [OperationContract]
        string GetTest(int FBillID);
        #endregion

        #region 获取合并相关方法

        /// <summary>
        /// 查询多负责人部门队列
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        DataTable QueryUserMultiDept(int FUserID);

        /// <summary>
        /// 获取合并数据
        /// </summary>
        /// <param name="FBillId"></param>
        /// <param name="FUserID"></param>
        /// <param name="FIDs"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetMergeData(int FBillId,int FUserID,string FIDs);
        #endregion

        #region 销售数据

        #region 公司队列

        /// <summary>
        /// 查询用户部门队列
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        DataTable QueryUserDept(int FUserID);
        #endregion

        #region 下钻队列
        /// <summary>
        /// 获取组织公司型的队列
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        DataTable QueryOrgCompanyList(int FUserID);
        #endregion


        #region 查询产品使用量
        /// <summary>
        /// 查询产品使用
        /// </summary>
        /// <param name="FCustID">客户ID</param>
        /// <param name="Page">页数</param>
        /// <param name="Limit">限制</param>
        /// <param name="FOrderField">排序字段</param>
        /// <param name="FAscDesc">升序降序</param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryCustProductUsage(long FCustID, int Page, int Limit, string FOrderField, string FAscDesc);

        /// <summary>
        /// 查询产品型号队列
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DataTable GetCustProductModel();

        /// <summary>
        /// 保存产品使用
        /// </summary>
        /// <param name="FCustID">客户ID</param>
        /// <param name="JsonData">保存数据</param>
        /// <param name="FUserID">操作人ID</param>
        /// <returns></returns>
        [OperationContract]
        string SaveCustProductUsage(long FCustID,string JsonData,int FUserID);
        #endregion
        #endregion

        #region 系统单据推送相关方法

        /// <summary>
        /// 获取业务推送数据
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        ApiResult GetBusinessData(string FUserID,string Search);

        /// <summary>
        /// 查询系统中已经存在的对象
        /// </summary>
        /// <param name="FCustName">客户名称</param>
        /// <param name="FObjectID">客户ID</param>
        /// <param name="FBusinessID">商机ID</param>
        /// <param name="FBillID">单据类型</param>
        /// <returns></returns>
        [OperationContract]
        DataTable GetSystemBusinessData(string FUserID,string FCustName, string FObjectID, string FBusinessID, int FBillID);

        /// <summary>
        /// 插入or修改
        /// </summary>
        /// <param name="FID">ID</param>
        /// <param name="FBillID">单据类型</param>
        /// <returns></returns>
        [OperationContract]
        DataTable InsterBusiness(string FID, string BusinessData,int FBillID);
        #endregion

        #region 联系人和线索相关方法

        /// <summary>
        /// 根据联系人单据查询线索相关信息
        /// </summary>
        /// <param name="FID">联系人单据ID</param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetChangeSaleData(string FID);

        /// <summary>
        /// 电子合同提交成功后将联系人改为已成交
        /// </summary>
        /// <param name="FID">线索ID</param>
        /// <returns></returns>
        [OperationContract]
        string CheckedChangeSale(string FID);

        /// <summary>
        /// 工作流联系人转线索
        /// </summary>
        /// <param name="FID">销售机会ID</param>
        /// <returns></returns>
        [OperationContract]
        string SaleToContact(string FID,string FUserID);

        /// <summary>
        /// 查询最近登录
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        DataTable RecentLogin(string FUserID);
        #endregion

        #region 查询线索重复信息
        /// <summary>
        /// Company name and mobile number are both sent as free strings. Matching and normalisation
        /// happen in the implementation, not in the contract.
        /// </summary>
        [OperationContract]
        string QuerySaleRepeatData(int FUserID,string FCompanyName,string FMobilePhone);
        #endregion

        #region 销售线索转换分析报表
        /// <summary>
        /// BeginDate and EndDate travel as strings, so the contract does no date validation. The
        /// accepted format is whatever the implementation parses.
        /// </summary>
        [OperationContract]
        DataSet ClueSourceConversionAnalysisReport(string BeginDate, string EndDate, string FFroms);
        #endregion

        #region 筛选方案
        /// <summary>
        /// FUserID and FBillID are strings here, though most operations take them as int. Callers
        /// must format them as text, and the same values must be used with SaveFilterProgramme to
        /// read back what was saved.
        /// </summary>
        [OperationContract]
        DataTable GetFilterProgramme(string FUserID,string FBillID);

        /// <summary>
        /// The return type is void, but the operation is not one-way. The client still waits for
        /// completion and receives any fault raised while saving.
        /// </summary>
        [OperationContract]
        void SaveFilterProgramme(string FUserID,string FBillID, string FFilterJson);
        #endregion

        #region 客户动态
        /// <summary>
        /// All four IDs are strings, so an empty or non-numeric value is not rejected by the
        /// contract itself.
        /// </summary>
        [OperationContract]
        string UpdateCustomerOpportunity(string FCustID, string FUserID, string FBusinessOpportunityID, string FBusinessOpportunityContactID);

        /// <summary>
        /// Dates travel as strings, as in ClueSourceConversionAnalysisReport.
        /// </summary>
        [OperationContract]
        DataSet AddCustDynamicReport(string BeginDate, string EndDate, string FilterID, string FUserID);
        #endregion

        #region 经销商销售汇总
        /// <summary>
        /// Takes no arguments, so the result is the same for every caller.
        /// </summary>
        [OperationContract]
        DataSet GetAllDeptData();

        /// <summary>
        /// FYear is a string, and FUserID is the only int argument.
        /// </summary>
        [OperationContract]
        DataSet DistributorSalesSummary(string FEmailOrgID, string FAreaTypeFiled, string FCustomer, string FSalesperson, string FYear,int FUserID);

        /// <summary>
        /// Takes no arguments. It supplies filter data for DistributorSalesSummary without
        /// reference to a user.
        /// </summary>
        [OperationContract]
        DataSet DistributorSalesSummaryFilter();

        #endregion

        #region 新零售企业销售统计
        /// <summary>
        /// Same string-plus-user pattern as DistributorSalesSummary. FYear is a string here too.
        /// </summary>
        [OperationContract]
        DataSet NationalSalesStatistics(string FEmailOrgID, string FYear, string FSeries,int FUserID);

        /// <summary>
        /// A DataTable returned directly from a WCF operation must have its TableName set, or the
        /// reply cannot be serialized. The same rule applies to every DataTable return in this
        /// contract.
        /// </summary>
        [OperationContract]
        DataTable GetOrgData();

        /// <summary>
        /// Returns a bare DataTable, so the TableName rule noted on GetOrgData applies.
        /// </summary>
        [OperationContract]
        DataTable GetTeamRoleData();

        /// <summary>
        /// All three IDs are strings here. Like every bare DataTable return, the result must carry
        /// a TableName.
        /// </summary>
        [OperationContract]
        DataTable GetOneTeamMember(string FBillID, string FID, string FUserID);

        #endregion

        #region 大客户 HMI项目
        /// <summary>
        /// JsonData is a string, so its structure is not described by the contract. It is parsed by
        /// the implementation.
        /// </summary>
        [OperationContract]
        string SaveHMIAnalysis(int FUserID, string FID, string JsonData);

        /// <summary>
        /// Same shape as SaveHMIAnalysis, except that the target is given as FBigCustomerID rather
        /// than FID.
        /// </summary>
        [OperationContract]
        string SaveHMIdata_rank(int FUserID, string FBigCustomerID, string JsonData);

        /// <summary>
        /// JsonData arrives as one string that the implementation parses. bigCustomeroperate below
        /// takes the same data already split into key/value rows.
        /// </summary>
        [OperationContract]
        string channelformsave1(int FUserID, string FBigCustomerID, string JsonData, string operate, string key);

        /// <summary>
        /// The serializer maps List&lt;Dictionary&lt;string,string&gt;&gt; to a list of key/value
        /// collections. Clients send structured rows rather than a JSON string, unlike
        /// channelformsave1.
        /// </summary>
        [OperationContract]
        string bigCustomeroperate(int FUserID, string FBigCustomerID, List<Dictionary<string, string>> JsonData, string operate, string key);
        /// <summary>
        /// 保存架构
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FBigCustomerID"></param>
        /// <param name="JsonData"></param>
        /// <returns></returns>
        [OperationContract]
        string struformsave1(int FUserID, string FBigCustomerID, string JsonData, string operate);

        /// <summary>
        /// 查询架构的数据
        /// </summary>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet QueryStructure2(int FUserID);

        #endregion

        #region 客户地区筛选数据
        /// <summary>
        /// Takes no arguments. The same filter data is returned to every caller.
        /// </summary>
        [OperationContract]
        DataSet GetCustAreaFilter();
        #endregion

        #region 公海树形队列
        /// <summary>
        /// 查询公海树形队列
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetSeaTreeData(int FBillID, int FUserID, string QueryType, bool IsShowManageSuperior, bool IsGetAlonePowerSea);

        /// <summary>
        /// 移交功能时查询公海树形队列
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetSeaTreeData_Transfer(int FBillID, int FUserID, string ObjectIDs);

        /// <summary>
        /// 领取功能时查询公海树形队列
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetSeaTreeData_Receive(int FBillID, int FUserID, string ObjectIDs);

        /// <summary>
        /// 根据公海截取小组成员
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FSeaID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetUserGroupTreeData_Sea(int FBillID, string FSeaID);

        /// <summary>
        /// 客户公海通过时判断是否符合转入公海的保护功能
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FIDs"></param>
        /// <returns></returns>
        [OperationContract]
        string CheckCustSeaTran(int FBillID, string FIDs);
        #endregion

        #region  经销商公司销售排行接口
        /// <summary>
        /// FDate is a string, and FOrgID and FEmailOrgID are strings too. Only FUserID is typed as
        /// an int.
        /// </summary>
        [OperationContract]
        DataSet CompanySalesRanking(string FOrgID, string FEmailOrgID, string FDate, int FUserID);
        #endregion

        #region 公海名称重复判断
        /// <summary>
        /// 判断公海名称是否重复
        /// </summary>
        /// <param name="FName"></param>
        /// <param name="FBillID"></param>
        /// <returns></returns>
        [OperationContract]
        string SeaDuplicateNameJudge(string FName, int FBillID);

        /// <summary>
        /// 获取用户可以查看的我的报表和部门公司报表
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FReportBillID"></param>
        /// <returns></returns>
        [OperationContract]
        DataSet GetUserEmailOrgDate(int FUserID, int FReportBillID);
        #endregion
    }
}
