/*
 * Builds one large T-SQL batch and runs it to return a paged feed of work-circle posts. Each post
 * comes with its comments, attachments, images, likes, forwarded originals and a total count.
 * QueryDynamic first prepends the script from GetUserRightOjectID, which fills the temporary table
 * #userRightOject with the customer, contact, lead and type-63 records the user may see. It then
 * builds #dept_wk with the departments tied to the user and joins both tables into #table, where
 * each query type decides which posts to keep. The statements must run in this order, because each
 * reads temporary tables that earlier ones create, and the batch drops them at the end.
 */
using System;
using System.Data;
using System.Data.SqlClient;


using DorveLio.Module;
using DorveLio.Help;
using DorveLio.Common;
using Newtonsoft.Json;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// 查询CRM动态
        /// </summary>
        /// <param name="FUserID">用户ID</param>
        /// <param name="pageindex">页码</param>
        /// <param name="QueryType">查询类型</param>
        /// <param name="FWorkCircleID">工作圈ID</param>
        /// <param name="FKeyWord">查询条件</param>
        /// <param name="FType">活动类型</param>
        /// <param name="FVisitType">关联类型 ：53客户 ，54联系人，56线索</param>
        /// <param name="FvisitObject">ID</param>
        /// <param name="limit">每页数量:默认20</param>
        /// <returns></returns>
        public DataSet QueryDynamic(int FUserID, int pageindex, string QueryType, int ThirdManID, int FWorkCircleID = 0, string FKeyWord = null, int FType = 0, int FVisitType = 0, int FvisitObject = 0, int limit = 20)
        {
            //ThirdManID 第三者或他人
            pageindex--;

            // The rights script must come first, because the post query joins #userRightOject as
            // t15 and that table has to be filled before #table is built. FBillID 0 asks for all
            // four record types, and true keeps only customers and leads with FGetStatus=1.
            string sql=GetUserRightOjectID(FUserID,0,true)+ Environment.NewLine;
            // Removes leftover temporary tables, so the later SELECT ... INTO statements do not
            // fail on a table that already exists.
            sql = sql + @"
            if object_id('tempdb..#table') is not null Begin 
            drop table #table 
            End 
            if object_id('tempdb..#res2') is not null Begin 
            drop table #res2 
            End 
            if object_id('tempdb..#dept') is not null Begin 
            drop table #dept 
            End 
            ";
           
            // #dept_wk holds the department IDs that a post's FOpenType can match for this user;
            // it is joined later as t16.
            if (IsAdminRole(FUserID))
            { //获取所有部门

                // Admins get every department row, so t16 matches any post whose FOpenType is a
                // department.
                sql = sql + @"
                select FID into #dept_wk from crm_OrgStructure ";
            }
            else
            {
                // The first recursive CTE walks down from each department the user belongs to, and
                // the second walks up to every parent; both results go into #dept_wk. Duplicates
                // are therefore possible, which is why the later join uses select distinct.
                // Example: a user in department 5, whose parent is 2 and whose child is 9, yields
                // 5, 9, 5, 2.
                sql = sql + @"
                --下级
                ;WITH T
                AS( 
                    SELECT t1.FID,t1.FParentID,0 L from crm_OrgStructure t1 inner join crm_OrgStructureEntry t2 on t1.FID=t2.FID where t2.FUserID=" + FUserID + @"
                    UNION ALL 
                    SELECT U.FID,U.FParentID,L+1   
                    FROM crm_OrgStructure U INNER JOIN T ON U.FParentID=T.FID  
                )
                SELECT FID into #dept_wk FROM T t1 
                --上级
                ;WITH T
                AS( 
                    SELECT t1.FID,t1.FParentID,0 L FROM crm_OrgStructure t1 inner join crm_OrgStructureEntry t2 on t1.FID=t2.FID where t2.FUserID=" + FUserID + @"
                    UNION ALL 
                    SELECT U.FID,U.FParentID,L+1   
                    FROM crm_OrgStructure U INNER JOIN T ON U.FID=T.FParentID
                )
                --合并所有上下级
                insert into #dept_wk(FID) 
                select FID from T 
                ";
            }

            // Collects every post with the flags the client reads. FIsLike and IsCollection show
            // whether the current user liked or saved it, and IsDelete is 1 only on the user's own
            // posts. t15 is non-null when the linked record is in the rights table under the same
            // bill type, and t16 is non-null when FOpenType names a department in #dept_wk; the
            // WHERE added by the switch filters on these.
            sql = sql + @"
            --查询动态
            select tt.FID,
			case when tt.FVisitType=54 and t14.FEntryID is not null then tt.FContent+'【联系人：'+t14.FName+'】' else tt.FContent end FContent,
			tt.FAddress,tt.FDateTime,tt.FForwardID,tt.FForwardNum,tt.FFromPort,tt.FLikeNum,tt.FLatitude,
			tt.FLongitude,tt.FLocationPoint,
			tt.FNeeds,tt.FOpenType,tt.FType,tt.FUserID,tt.FvisitObject,tt.FVisitType,t2.FName,t3.FHeadPortraitUrl,
            (case when t8.FUserID is null then 0 else 1 end) FIsLike,
            (case when t9.FUserID is null then 0 else 1 end) IsCollection,
            (case tt.FUserID when " + FUserID + @" then 1 else 0 end) IsDelete,
            t4.FUserID ForwardUserID,t5.FName ForwardUserName,t4.FContent ForwardContent,
            --case tt.FVisitType when 56 then t6.FNumber when 53 then t7.FNumber when 63 then t17.FServiceNo else '' end as FVisitNumber,
            --case tt.FVisitType when 56 then t6.FName when 53 then t7.FName when 63 then t18.FName else t14.FName end as FVisitName,
            case tt.FVisitType when 53 then '客户' when 54 then '联系人' when 56 then '销售线索' when 63 then '服务工单' else '' end as FVisitTypeText,
            t10.FName FOpenTypeName,
			t13.FName FTypeName,
			t15.FNumber FVisitNumber,
			t15.FDeptName FDeptName,
			t15.FName FVisitName
            into #table from crm_WorkCircle tt 
            left join t_User t2 on tt.FUserID=t2.FID 
            left join crm_User t3 on tt.FUserID=t3.FID  
            left join crm_WorkCircle t4 on tt.FForwardID=t4.FID
            left join t_User t5 on t4.FUserID=t5.FID
            --left join crm_SaleLead t6 on tt.FvisitObject=t6.FID
            --left join crm_Customer t7 on tt.FVisitObject=t7.FID
            left join crm_Like t8 on t8.FWorkCircleID=tt.FID and t8.FUserID=" + FUserID + @"
            left join crm_Collection t9 on t9.FWorkCircleID=tt.FID and t9.FUserID=" + FUserID + @"
            left join crm_OrgStructure t10 on t10.FID=tt.FOpenType 
            left join (select t11.FNumber,t11.FName from t_SubMessage t11 inner join t_ItemClass t12 on t11.FItemClassID=t12.FID where t12.FBillID=23 and t12.FKey=1013) t13 on t13.FNumber=tt.FType
            --left join crm_CustContact t14 on tt.FvisitObject=t14.FEntryID
            left join #userRightOject t15 on tt.FvisitObject=t15.FID and tt.FVisitType=t15.FBillID 
            left join (select distinct FID from #dept_wk) t16 on tt.FOpenType=t16.FID
            left join crm_CustContact t14 on tt.FvisitObject=t14.FEntryID and t14.FID=" + FvisitObject + @" 
            --left join crm_WorkServiceReq t17 on tt.FvisitObject=t17.FID
            --left join crm_customer t18 on t17.FServiceCustID=t18.FID
            ";

            // Each query type appends its own join and WHERE to the #table statement. An unknown
            // type returns an empty DataSet without sending anything to the database.
            switch (QueryType)
            {
                // Keeps only posts the current user wrote, with no visibility check.
                case "我的发布": sql = sql + @"where tt.FUserID=" + FUserID + " "; break;
                case "我的关注":
                    // Keeps posts by users the current user follows, limited to posts that have
                    // FOpenType 0, are linked to a visible record, or are shared with a department
                    // in #dept_wk.
                    sql = sql + @"
                    inner join crm_Follow tf on tf.FUserID=" + FUserID + @" and tt.FUserID=tf.FollowUserID
                    where tt.FOpenType=0 or t15.FID is not null or t16.FID is not null 
                    --tt.FOpenType!=-1 and (exists(select FollowUserID from crm_Follow where FUserID=" + FUserID + @" and FollowUserID=tt.FUserID) 
                    --and(tt.FOpenType = 0 or exists(select FID from #dept where FID=tt.FOpenType)))
                    "; break;
                // t9 is the current user's collection row, so a non-null key keeps only saved
                // posts.
                case "我的收藏": sql = sql + @"
                    where t9.FWorkCircleID is not null 
                    --where tt.FOpenType!=-1 and (exists(select FWorkCircleID from crm_Collection where FUserID=" + FUserID + @" and FWorkCircleID=tt.FID) 
                    --and (tt.FOpenType=0 or exists(select FID from #dept where FID=tt.FOpenType))) 
                    "; break;
                // AND binds before OR, so this keeps three groups: the user's own posts not marked
                // -1, posts marked -1 whose linked record is visible, and any post whose FOpenType
                // is a department the author belongs to.
                case "我的部门": sql = sql + @"
                    left join crm_OrgStructureEntry s0 on s0.FID=tt.FOpenType and s0.FUserID=tt.FUserID
                    where tt.FOpenType<>-1 and tt.FUserID=" + FUserID + @" or (tt.FOpenType=-1 and t15.FID is not null) or isnull(s0.FID,0)<>0              
                    "; break;
                case "我的回复":
                case "我的点赞":
                // The three labels share one branch. The message type is the query type with the
                // "我的" prefix removed, so "我的点赞" looks for type "点赞" and "@" stays "@". The inner
                // join keeps only posts with such a message to the current user.
                case "@": sql = sql + @"
                    inner join crm_Message sm on sm.FWorkCircleID=tt.FID 
                    where sm.FUserID=" + FUserID + " and sm.FMessageType='" + QueryType.Replace("我的", "") + @"' 
                    "; break;
                // Shows another user's posts only where the current user could see them: FOpenType
                // 0, a visible linked record, or sharing with one of the user's departments.
                case "Ta的": sql = sql + @"
                    where tt.FUserID=" + ThirdManID + @" and (tt.FOpenType=0 or t15.FID is not null or t16.FID is not null)
                    --where tt.FOpenType!=-1 and (tt.FUserID=" + ThirdManID + @" and (tt.FOpenType=0 or exists(select FID from #dept where FID=tt.FOpenType)))
                    "; break;
                // Keeps posts written by the other user that carry an "@" message addressed to the
                // current user.
                case "Ta@": sql = sql + @"
                    inner join crm_Message sm on sm.FWorkCircleID=tt.FID 
                    where tt.FUserID=" + ThirdManID + " and sm.FUserID=" + FUserID + @" and sm.FMessageType='@' 
                    "; break;
                // Keeps posts of type 3 whose linked record is in the rights table.
                case "外勤": sql = sql + @"
                    where tt.FType=3 and t15.FID is not null  
                    --(tt.FOpenType=-1 and tt.FUserID=" + FUserID + @" ) and (tt.FVisitType<>0 and tt.FVisitType is not null) and( tt.FUserID=" + FUserID + @" or exists(select FID from #dept where FID=tt.FOpenType))
                    "; break;
                // Keeps everything the user may see: a visible linked record, FOpenType 0, the
                // user's own post, or a post shared with a department in #dept_wk.
                case "全部": sql = sql + @"
                    where t15.FID is not null or tt.FOpenType=0 or tt.FUserID=" + FUserID + @" or t16.FID is not null 
                    "; break;
                // Fetches one post by ID with no visibility filter; the keyword filter and paging
                // below still apply.
                case "单条": sql = sql + @"
                    where tt.FID=" + FWorkCircleID; break;
                // Activity records for one given record, or for all visible records when no record
                // is passed. "1=1" lets every later condition start with "and".
                case "活动记录":
                    sql = sql + " where 1=1 ";
                    if (FvisitObject != 0)
                    {
                        if (FVisitType == (int)EnumBillKey.CRM_Customer)
                        {
                            // For a customer, rows where t14 matched are also kept. t14 matches
                            // only contacts whose FID equals FvisitObject, so this adds the posts
                            // about that customer's contacts.
                            sql = sql + " and (tt.FvisitObject=" + FvisitObject + "   or t14.FEntryID is not null )";
                        }
                        else
                        {
                            sql = sql + " and tt.FvisitObject=" + FvisitObject + "";
                        }

                    }
                    else
                    {
                        // With no record ID, only posts linked to records in the rights table are
                        // kept.
                        sql += " and t15.FID is not null ";
                    }
                    if (FType != 0)
                    {
                        sql = sql + " and tt.FType=" + FType;
                    }
                    else
                    {
                        // FType 0 means no type filter, but posts whose own type is 0 are still
                        // excluded.
                        sql = sql + " and tt.FType<>0";
                    }

                    if (FVisitType != 0)
                    {
                        if (FVisitType == (int)EnumBillKey.CRM_Customer)
                        {
                            // For customers, visit type 54 (labelled 联系人 in FVisitTypeText) is
                            // allowed too, matching the contact rows included above.
                            sql = sql + " and (tt.FVisitType=" + FVisitType + "   or tt.FVisitType=54 )";
                        }
                        else
                        {
                            sql = sql + " and tt.FVisitType=" + FVisitType;
                        }
                    }

                    break;
                default: return new DataSet();
            }
            string SQL = "";
            // FKeyWord is a JSON array of objects with Field, Compare and KeyWord. Each entry
            // becomes a condition through CompareActionText; the first stands alone, and later
            // ones are merged in through AppendCondition. JSON that is not an array throws on the
            // cast, and an entry missing one of these keys throws on ToString.
            if (FKeyWord != null && FKeyWord != "")
            {
                Newtonsoft.Json.Linq.JArray jsonRet = (Newtonsoft.Json.Linq.JArray)JsonConvert.DeserializeObject(FKeyWord);
                string strWhere = "";
                for (int i = 0; i < jsonRet.Count; i++)
                {
                    if (strWhere == "")
                    {
                        strWhere = CompareActionText(jsonRet[i]["Field"].ToString(), jsonRet[i]["Compare"].ToString(), jsonRet[i]["KeyWord"].ToString());
                    }
                    else
                    {
                        strWhere = AppendCondition(strWhere, CompareActionText(jsonRet[i]["Field"].ToString(), jsonRet[i]["Compare"].ToString(), jsonRet[i]["KeyWord"].ToString()));
                    }
                }

                // The merged condition is wrapped in parentheses and appended to the #res2 filter,
                // so it tests the columns of #table.
                SQL = strWhere == "" ? "" : " and (" + strWhere + ")";
            }

            // Numbers the matching rows newest first, with FID breaking FDateTime ties, so page
            // boundaries do not shift between calls.
            sql = sql + " select  ROW_NUMBER()over(order by FDateTime desc,FID desc) num,* into #res2 from #table where 1=1 " + SQL;
            // pageindex was decremented on entry, so callers pass a 1-based page. Example: page 3
            // with limit 20 skips num 1 to 40 and returns 41 to 60. This select is the first
            // result set.
            sql = sql + @"
            drop table #dept_wk
            select top " + limit + @" * from #res2 where num>" + limit * pageindex + @"  order by num ";
            // Each following result set repeats the same page subquery, so it covers exactly the
            // posts of that page. In order, they are first-level comments (FReplyID null or 0),
            // attachments and images of the posts and of the posts they forward, replies, likers,
            // and forwarded originals. CanDelete is 1 for a comment's own author and for the
            // author of the post it belongs to. The final count covers all matching rows before
            // paging.
            sql = sql + Environment.NewLine + @"
            --查询一级评论   
            select t1.*,t2.FName,isnull(t4.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrlOne,
			case FUserID when " + FUserID + @" then 1 when (select FUserID from crm_WorkCircle where FID=t1.FWorkCircleID) then 1 else 0 end CanDelete
			from crm_WorkCircleComment t1 
			left join t_User t2 on t1.FUserID=t2.FID 
			left join crm_User t4 on t4.FID=t1.FUserID
			where t1.FWorkCircleID in
            (select top " + limit + " FID from #res2 where num>" + limit * pageindex + @" order by num) and (FReplyID is null or FReplyID=0)
            --查询附件 
            select * from crm_EnclosurePath where FWorkCircleID in(select top " + limit + @"  FID from #res2 where num>" + limit * pageindex + " order by num) OR FWorkCircleID IN(select top " + limit + @"  FForwardID from #res2 where num>" + limit * pageindex + " order by num)" + Environment.NewLine + @"
            --查询图片路径  
            select * from crm_ImagePath where FWorkCircleID in(select top " + limit + @"  FID from #res2 where num>" + limit * pageindex + " order by num) OR FWorkCircleID IN(select top " + limit + @"  FForwardID from #res2 where num>" + limit * pageindex + " order by num) " + Environment.NewLine + @"
            --查询非一级评论  
            select t1.*,t2.FName,t3.FName FReplyUserName,isnull(t4.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrlOne,
            isnull(t5.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrlTwo,
			case FUserID when " + FUserID + @" then 1 when (select FUserID from crm_WorkCircle where FID=t1.FWorkCircleID) then 1 else 0 end CanDelete
			from crm_WorkCircleComment t1 
			left join t_User t2 on t1.FUserID=t2.FID 
			left join t_User t3 on t3.FID=t1.FReplyUserID
			left join crm_User t4 on t4.FID=t1.FUserID
			left join crm_User t5 on t5.FID=t1.FReplyUserID
			where t1.FWorkCircleID in 
            (select top " + limit + @"  FID from #res2 where num>" + limit * pageindex + @" order by num) and (FReplyID is not null and FReplyID<>0) " + Environment.NewLine + @" 
            --点赞的人
            select tl.*,(select FName from t_User where FID=tl.FUserID) FName,(select isnull(FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrl from crm_User where FID=tl.FUserID) FHeadPortraitUrl 
            from crm_Like tl where FWorkCircleID in(select top " + limit + @"  FID from #res2 where num>" + limit * pageindex + " order by num) " + Environment.NewLine + @"
            --原始转发动态

            select tt.*,t2.FName as FUserName,isnull(t3.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrl
            from  crm_WorkCircle tt 
            left join t_User t2 on tt.FUserID=t2.FID 
            left join crm_User t3 on tt.FUserID=t3.FID 
            where tt.FID in(select top " + limit + " FForwardID from #res2 where num>" + limit * pageindex + @" order by num)" + Environment.NewLine + @"
            select count(1) from #res2 --条目数
            drop table #res2 
            drop table #table 
			if object_id('tempdb..#userRightOject') is not null Begin 
            drop table #userRightOject 
            End  ";
            // The DataSet tables follow the order of the selects: page rows, first-level comments,
            // attachments, images, replies, likes, forwarded posts, then the total count.
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }

        /// <summary>
        /// 获取用户权限对象，并插入临时表
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FBillID">单据标识：53客户,54联系人,56线索</param>
        /// <param name="IsGet">是否公海</param>
        /// <returns></returns>
        private string GetUserRightOjectID(int FUserID, int FBillID = 0, bool IsGet = true)
        {
            // Admins skip the owner filter below but still get the FGetStatus filter.
            bool IsAdmin = IsAdminRole(FUserID);

            // Zero means all four types: customers, contacts, leads and 63. Each type fills the
            // same temporary table under its own bill ID.
            int[] arrFBillID = FBillID == 0 ? new int[] { (int)EnumBillKey.CRM_Customer, (int)EnumBillKey.CRM_CustContact, (int)EnumBillKey.CRM_SaleLead,63 } : new int[] { FBillID };
            // #userRightOject holds one row per visible record, with its ID, bill type, number,
            // department name and name; QueryDynamic joins it on FID and FBillID.
            string strAll = @"
            if object_id('tempdb..#userRightOject') is not null Begin
            drop table #userRightOject
            End 
            create table #userRightOject
            (
            	FID int,
                FBillID int,
				FNumber nvarchar(100),
				FDeptName nvarchar(100),
				FName nvarchar(100)
            )
            --复制了自增长架构 当 IDENTITY_INSERT 设置为 OFF 时，
            if object_id('tempdb..#user') is not null Begin
            drop table #user
            End 
            ";

            // IsUser records whether this script has already created #user. Later steps then
            // insert into it, because a second SELECT INTO would fail on the existing table.
            bool IsUser = false;
            bool IsDept = false;
            for (int i = 0; i < arrFBillID.Length; i++)
            {
                // MaxPower's level for the query right picks the owner rule below. Level 1 allows
                // the user's own records, 2 adds records of employee subordinates, 3 adds records
                // of people sharing a department, and 4 adds records of the department subtree.
                // Any other level adds no owner condition.
                int power = MaxPower(FUserID, arrFBillID[i], "FQuery");
                string strSQL = "";
                string strSQL2 = "";
                if (power == 2)
                {//下级
                    // Walks t_Emp down by FSupEmpID from the user's employee and collects the user
                    // IDs of that employee and all subordinates. MAXRECURSION 0 lifts the default
                    // limit of 100 levels. The declare is added only once, because T-SQL rejects
                    // declaring the same variable twice in one batch.
                    strSQL2 = Environment.NewLine + (strAll.IndexOf("declare @FEmpID") == -1 ? "declare @FEmpID int;" : "") + @"
                      select @FEmpID = FEmpID from t_User tt inner join t_Emp t2 on tt.FEmpID=t2.FID where tt.FID=" + FUserID + @"
                      ;WITH T
                      AS( 
                          SELECT FID,FSupEmpID,FName,0 L from t_Emp where FID=@FEmpID
                          UNION ALL 
                          SELECT U.FID,U.FSupEmpID,U.FName,L+1   
                          FROM t_Emp U INNER JOIN T ON U.FSupEmpID=T.FID  
                      )
                      " + (IsUser ? "insert into #user(FID) select t2.FID " : "select t2.FID into #user") + @"
                      from T 
                      inner join t_User t2 on T.FID=t2.FEmpID
                      OPTION(MAXRECURSION 0)";
                    IsUser = true;

                }
                else if (power == 4)
                {//下级部门
                    // Collects into #user the users of every department the user belongs to and of
                    // all their child departments.
                    strSQL2 = strSQL2 + @"
                    ;WITH T
                    AS( 
                    SELECT FID,FParentID,FName,0 L from crm_OrgStructure where FID in(select FID from crm_OrgStructureEntry where FUserID=" + FUserID + @")
                    UNION ALL 
                    SELECT U.FID,U.FParentID,U.FName,L+1   
                    FROM crm_OrgStructure U INNER JOIN T ON U.FParentID=T.FID  
                    )
                    --" + (IsDept ? "insert into #dept(FID) select distinct FID " : "select distinct FID into #dept") + @" from T
                    " + (IsUser ? "insert into #user(FID) select FUserID FID " : "select FUserID FID into #user") + @" from T 
                    inner join crm_OrgStructureEntry t0 on t0.FID=T.FID 
                    inner join t_User t1 on t0.FUserID=t1.FID
                    OPTION(MAXRECURSION 0)";
                    IsUser = true;
                    IsDept = true;
                }
                string TeamTable = "";
                string strBill = "";
                string strWhere = "";
                string person = "";
                // Each bill type supplies its team table and a subquery yielding FID, FNumber,
                // FDeptName and FName. Contacts use FEntryID as FID, and type 63 takes its number
                // from FServiceNo and its name and department from the service customer.
                if (arrFBillID[i] == (int)EnumBillKey.CRM_Customer)
                {
                    TeamTable = "crm_CustomerTeam";
                    strBill = strBill + Environment.NewLine + @" 
                    select t1.FID,t1.FNumber,t2.FName FDeptName,t1.FName from crm_Customer t1
                    left join crm_OrgStructure t2 on t1.FToDeptID=t2.FID ";
                    // With IsGet, only customers and leads with FGetStatus=1 are kept; contacts
                    // and type 63 get no such filter.
                    strWhere = IsGet ? " and FGetStatus=1 " : "";
                }
                else if (arrFBillID[i] == (int)EnumBillKey.CRM_CustContact)
                {
                    TeamTable = "crm_CustContactTeam";
                    strBill = strBill + Environment.NewLine + @" 
                    select t1.FEntryID FID,t1.FNumber,t2.FName FDeptName,t1.FName from crm_CustContact t1 
                    left join crm_OrgStructure t2 on t1.FToDeptID=t2.FID ";
                }
                else if (arrFBillID[i] == (int)EnumBillKey.CRM_SaleLead)
                {
                    TeamTable = "crm_SaleLeadTeam";
                    strBill = strBill + Environment.NewLine + @" 
                    select t1.FID,t1.FNumber,t2.FName FDeptName,t1.FName from crm_SaleLead t1 
                    left join crm_OrgStructure t2 on t1.FToDeptID=t2.FID ";
                    strWhere = IsGet ? " and FGetStatus=1" : "";
                }
                else if (arrFBillID[i] == 63)
                {
                    // Type 63 tests team membership against the customer team table, keyed by the
                    // service customer (t2) or the request customer (t4).
                    TeamTable = "crm_CustomerTeam";
                    strBill = strBill + Environment.NewLine + @" 
                    select t1.FID,t1.FServiceNo FNumber,t3.FName FDeptName,t2.FName from crm_WorkServiceReq t1
                    left join crm_Customer t2 on t1.FServiceCustID=t2.FID 
                    left join crm_OrgStructure t3 on t2.FToDeptID=t3.FID 
                    left join crm_Customer t4 on t1.FReqCustID=t4.FID
                    left join crm_OrgStructure t5 on t4.FToDeptID=t5.FID 
                    ";

                }
                if (!IsAdmin)
                {
                    // userfid is the column compared with the team table's FID. It is the record
                    // itself for customers and leads, the contact entry for contacts, and the
                    // service customer for type 63.
                    string userfid = arrFBillID[i] == (int)EnumBillKey.CRM_Customer || arrFBillID[i] == (int)EnumBillKey.CRM_SaleLead ? " t1.FID " : arrFBillID[i] == (int)EnumBillKey.CRM_CustContact ? " t1.FEntryID " : " t2.FID ";
                    if (power == 1)
                    {
                        // Level 1: FToUser is the user, or the user is a team member with FBan=0.
                        // For type 63 the owner tested is the service customer's.
                        person = " and ("+(arrFBillID[i] == 63 ? "t2" :"t1") + ".FToUser=" + FUserID + " or " + userfid + " in(select DISTINCT FID from " + TeamTable + " where FUserID=" + FUserID + " and FBan=0))";
                    }
                    else if (power == 2)
                    {
                        // Level 2 runs the same test against everyone in #user built above.
                        person = " and ("+(arrFBillID[i] == 63 ? "t2" : "t1") + ".FToUser in (select FID from #user) or " + userfid + " in(select DISTINCT FID from " + TeamTable + " where FUserID in(select FID from #user) and FBan=0))";
                    }
                    else if (power == 3)
                    {
                        // Level 3 adds owners who belong to any department the user belongs to.
                        // For type 63, both the service customer and the request customer are
                        // tested for owner, team and department.
                        if (arrFBillID[i] != 63)
                        {
                            person = " and (" + (arrFBillID[i] == 63 ? "t2" : "t1") + ".FToUser=" + FUserID + " or " + userfid + " in(select DISTINCT FID from " + TeamTable + " where FUserID=" + FUserID + " and FBan=0) or " + (arrFBillID[i] == 63 ? "t2" : "t1") + ".FToUser in(select FUserID from crm_OrgStructureEntry where FID in(select FID from crm_OrgStructureEntry where FUserID=" + FUserID + ")))";
                        }
                        else
                        {
                            person = " and (t2.FToUser=" + FUserID + " or t4.FToUser=" + FUserID + " or " + userfid + " in(select DISTINCT FID from " + TeamTable + " where FUserID=" + FUserID + " and FBan=0) or t4.FID in(select DISTINCT FID from " + TeamTable + " where FUserID=" + FUserID + " and FBan=0) or t2.FToUser in(select FUserID from crm_OrgStructureEntry where FID in(select FID from crm_OrgStructureEntry where FUserID=" + FUserID + ")) or t4.FToUser in(select FUserID from crm_OrgStructureEntry where FID in(select FID from crm_OrgStructureEntry where FUserID=" + FUserID + ")))";
                        }
                    }
                    else if (power == 4)
                    {
                        // Level 4 adds owners listed in #user, which holds the members of the
                        // department subtree.
                        if (arrFBillID[i] != 63)
                        {
                            person = " and (" + (arrFBillID[i] == 63 ? "t2" : "t1") + ".FToUser=" + FUserID + " or " + userfid + " in(select DISTINCT FID from " + TeamTable + " where FUserID=" + FUserID + " and FBan=0) or " + (arrFBillID[i] == 63 ? "t2" : "t1") + ".FToUser in(select FID from #user))";
                        }
                        else
                        {
                            person = " and (t2.FToUser=" + FUserID + " or t4.FToUser=" + FUserID + " or " + userfid + " in(select DISTINCT FID from " + TeamTable + " where FUserID=" + FUserID + " and FBan=0) or t4.FID in(select DISTINCT FID from " + TeamTable + " where FUserID=" + FUserID + " and FBan=0) or t2.FToUser in(select FID from #user) or t4.FToUser in(select FID from #user))";
                        }
                    }
                }

                // "1=1" lets both person and strWhere begin with "and".
                strBill = strBill + @" where 1=1 " + person + strWhere + " ";
                // Tags each row with its bill type, so the same ID under different types stays
                // distinct for the join on FBillID.
                strSQL = strSQL2 + Environment.NewLine + @" insert into #userRightOject(FID,FBillID,FNumber,FDeptName,FName) select FID," + arrFBillID[i] + @",FNumber,FDeptName,FName from (" + Environment.NewLine +
                strBill + @")t0" + Environment.NewLine;
                // Between types, #user is only emptied, so a later level-2 or level-4 step can
                // insert into it; after the last type it is dropped. Example: if two types both
                // run at level 2, the first creates #user with SELECT INTO, the delete clears it,
                // the second inserts into it, and the final step drops it.
                strSQL = strSQL + @"
                if object_id('tempdb..#user') is not null Begin
                " + (i == arrFBillID.Length - 1 ? @"
                drop table #user 
                " : " delete #user ") + @"
                End 
                ";
                // Nothing runs here; the script is returned as text and executes only when
                // QueryDynamic sends the whole batch.
                strAll = strAll + strSQL;
            }
            return strAll;
        }

        /// <summary>
        /// 检查技师是否在该工单的服务计划中
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <returns></returns>
        private bool CheckPlanUser(int FUserID, int FID)
        {
            // Joins the service request to its plans and plan entries. Filtering on t3's
            // technician means only plan entries assigned to this user are counted.
            string sql = @"
            select COUNT(1) from crm_WorkServiceReq t1 
            left join crm_WorkServicePlan t2 on t1.FID=t2.FWorkServiceID
            left join crm_WorkServicePlan_Entry t3 on t2.FEntryID=t3.FPlanID
            where t1.FID=" + FID + " and t3.FTechUserID=" + FUserID;

            // A count above zero means the technician appears in at least one plan entry of the
            // request.
            if (sqlHelper.ExecuteScalar(sql, null) <= 0)
            {
                return false;
            }
            return true;
        }
    }
}
