/*
 * Exposes permission checks and dropdown lookups as JSON strings. Each public method validates its
 * string inputs and then either runs a query through sqlHelper or delegates to BLL_CRMService or
 * _public. The outcome is wrapped in an ApiResult whose Code is "ok" on success, or "showMessage"
 * with a readable reason on failure. Callers always receive serialized JSON rather than the result
 * objects themselves.
 */
using DorveLio.Help;
using DorveLio.Module;
using System.Data.SqlClient;

namespace DorveLio.BLL
{
    public partial class BLL_CRMApiServer
    {
        /// <summary>
        /// 查询某(个)团队成员对某(个)数据所能操作的功能
        /// </summary>
        public string QueryUserActionJurisdiction(string ID, int ActionUser, string TableName) => JsonHelper.ToJson(QueryUserActionJurisdictionService(ID, ActionUser, TableName));

        /// <summary>
        /// 获取当前登录人可选的发布范围（BLL_CRMService.QueryOpenType：所在部门 + 全公司）
        /// </summary>
        public string QueryOpenType(int FUserID) => JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = new BLL_CRMService().QueryOpenType(FUserID).Tables[0] });

        /// <summary>
        /// 获取下拉框数据
        /// </summary>
        /// <param name="GetType">types 活动记录类型 | tags 所属行业(1017) | source 线索来源(1016)</param>
        public string GetDropdownBoxData(string GetType)
        {
            // Maps the requested type to an item-class key: "tags" becomes 1017 and "source"
            // becomes 1016. Anything else, including "types", gets an empty key here.
            string FKey = GetType == "tags" ? "1017" : GetType == "source" ? "1016" : "";
            // Only "types" may go on with an empty key. For example, GetType "abc" gives FKey ""
            // and is rejected, while "types" is answered from _public.GetRecordType instead of the
            // item query.
            if (GetType != "types" && FKey == "")
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = GetType == "types" ? _public.GetRecordType().Tables[0] : sqlHelper.ExecuteQuery(@"
                select tt.FID id,tt.FName [name] from t_SubMessage tt
                inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
                where t1.FBillID=23 and t1.FKey=@FKey order by tt.FNumber", new SqlParameter[] { new SqlParameter("@FKey", FKey) })
            });
        }

        /// <summary>
        /// 查询用户某值的具体权限功能（该表的按钮权限，同 QureUserMenuButton）
        /// </summary>
        public string MonitorUserJurisdiction(string FUserID, string FBillID)
        {
            // Both ids must parse as integers; a non-numeric value in either one returns the
            // parameter error before any lookup runs.
            if (!int.TryParse(FUserID, out int UserID) || !int.TryParse(FBillID, out int BillID))
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }
            return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = new BLL_CRMService().QureUserMenuButton(UserID, BillID) });
        }

        /// <summary>
        /// 查询菜单权限（管理员或角色菜单 t_RoleMenu 含该菜单）
        /// </summary>
        public string MonitorUserMenuJurisdiction(string FUserID, string MenuName)
        {
            if (!int.TryParse(FUserID, out int UserID))
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }
            // A row comes back when the named menu (tree node type 2 or 3) exists and the user
            // either belongs to role 1 or holds a role whose t_RoleMenu rows include that menu's
            // FBillID.
            string sql = @"
            select 1 from t_Tree tt where tt.FType in(2,3) and tt.FName=@MenuName
            and (exists(select 1 from t_RoleUser where FUserID=@FUserID and FID=1)
            or tt.FBillID in(select FBillID from t_RoleMenu where FID in(select t0.FID from t_RoleOrg t0 left join t_RoleUser t1 on t0.FID=t1.FID where t1.FUserID=@FUserID)))";
            bool IsHave = sqlHelper.ExecuteQuery(sql, new SqlParameter[] { new SqlParameter("@FUserID", UserID), new SqlParameter("@MenuName", MenuName) }).Rows.Count > 0;
            // Any returned row means access. An unknown menu name also yields zero rows, so it is
            // reported exactly like a denied one.
            return JsonHelper.ToJson(new ApiResult() { Code = IsHave ? "ok" : "showMessage", Result = IsHave ? "有权限" : "无此菜单的访问权限！" });
        }

        /// <summary>
        /// 查询顶部按钮权限（菜单名找到 FBillID 后同 IsHaveButtomPower）
        /// </summary>
        /// <param name="MenuName">菜单名</param>
        public string MonitorUserActionJurisdiction(string FUserID, string MenuName, string ActionName)
        {
            if (!int.TryParse(FUserID, out int UserID))
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = "参数异常" });
            }
            // Resolves the menu name to its bill id first, because the button check works on bill
            // ids rather than menu names.
            int FBillID = sqlHelper.ExecuteScalar("select FBillID from t_Tree where FType in(2,3) and FName=@MenuName", new SqlParameter[] { new SqlParameter("@MenuName", MenuName) });
            string result = _public.IsHaveButtomPower(UserID, FBillID, ActionName);
            // IsHaveButtomPower signals success with the exact string "OK". Any other string is
            // passed through unchanged as the message.
            return JsonHelper.ToJson(new ApiResult() { Code = result == "OK" ? "ok" : "showMessage", Result = result == "OK" ? "有权限" : result });
        }
    }
}
