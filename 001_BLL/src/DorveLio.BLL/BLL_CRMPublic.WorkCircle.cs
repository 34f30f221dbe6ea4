/*
 * Implements the work-circle feed behind the app and mini-program: publishing, forwarding, reading
 * and deleting posts, commenting, following users, listing a record's team and checking new
 * customers for duplicates. Write methods collect several SQL statements in a dictionary and hand
 * them to sqlHelper to run together as one transaction or save call. Each dictionary key is a
 * fresh array holding a Guid and the statement text, and the value is that statement's parameters
 * or null. Post content passes TextSecCheck before anything is written. SetBillTableName must run
 * before the shared Table and TeamTable names are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DorveLio.Module;
using System.Data.SqlClient;
using DorveLio.Common;

namespace DorveLio.BLL
{
    /// <summary>
    /// APP和小程序公共接口
    /// </summary>
    public partial class BLL_CRMPublic
    {
        #region 操作工作圈

        /// <summary>
        /// 发布工作圈
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="Content"></param>
        /// <param name="ImagePaths"></param>
        /// <returns></returns>
        public string ReleaseWorkCircle(int FUserID, string Content, string ImagePaths, crm_EnclosurePath[] elist, string AtUserID, string FFromPort,int OpenType, int FType, int FVisitType, int FvisitObject, string FLongitude, string FLatitude, string choiceAddressTitle,string FNeeds,string FLocationPoint)
        {
            // A failed text check ends the call early and returns the checker's own result text,
            // so nothing is written.
            var isSuccess = TextSecCheck(Content);
            if (isSuccess.Code != "ok")
            {
                return isSuccess.Result.ToString();
            }
            //关联客户的活动记录，检测是否添加过服务计划
            if (FVisitType == 63 && FType == 3 && (!CheckPlanUser(FUserID, FvisitObject)))
            {
                return "请先添加服务计划";
            }
            // Follow-up statements go here; the main insert is passed to ActionSaveData separately
            // because its SCOPE_IDENTITY result is the new post's ID.
            Dictionary<object[], SqlParameter[]> sqlList = new Dictionary<object[], SqlParameter[]>();
            string strSql = @"
            insert into crm_WorkCircle(FUserID,FContent,FShowObject,FDateTime,FLikeNum,FForwardNum,FIsForward,FFromPort,FOpenType,FType,FVisitType,FvisitObject,FLongitude,FLatitude,FAddress,FNeeds,FLocationPoint) 
            values(@FID,@Content,0,@Time,0,0,0,@FFromPort,@FOpenType,@FType,@FVisitType,@FvisitObject,@FLongitude,@FLatitude,@FAddress,@FNeeds,@FLocationPoint);
            SELECT SCOPE_IDENTITY(); 
            ";
            // Zero and null arguments are stored as database NULL rather than 0 or empty, so unset
            // visit fields stay distinguishable from real IDs.
            SqlParameter[] parameters = { new SqlParameter("@FID", FUserID), new SqlParameter("@Content", Content), new SqlParameter("@Time", DateTime.Now)
            ,new SqlParameter("@FOpenType",OpenType),new SqlParameter("@FFromPort",FFromPort)
            ,new SqlParameter("@FType",FType==0?DBNull.Value:(object)FType)
            ,new SqlParameter("@FVisitType",FVisitType==0?DBNull.Value:FVisitType.ToString())    //活动记录来源，市场活动或联系人或客户
            ,new SqlParameter("@FvisitObject",FvisitObject==0?DBNull.Value:FvisitObject.ToString())    //活动记录关联的对象
            ,new SqlParameter("@FLongitude",FLongitude==null?DBNull.Value:(object)FLongitude)    //经度
            ,new SqlParameter("@FLatitude",FLatitude==null?DBNull.Value:(object)FLatitude)    //纬度
            ,new SqlParameter("@FAddress",choiceAddressTitle!=null?choiceAddressTitle=="插入位置"?DBNull.Value:(object)choiceAddressTitle:DBNull.Value)    //选择位置，微信选择插入位置，可选择【不显示位置】
            ,new SqlParameter("@FNeeds",FNeeds==null?DBNull.Value:(object)FNeeds)    //活动记录配置的需求
            ,new SqlParameter("@FLocationPoint",FLocationPoint==null?DBNull.Value:(object)FLocationPoint)    //地图上的位置点
            };
            //更新File卡片最后跟进时间
            if (FVisitType != 0)
            {
                // SetBillTableName fills Table from the visit type; the update depends on it being
                // set first.
                SetBillTableName(FVisitType);
                // Contacts are keyed by FEntryID and other bills by FID. For example, a contact
                // with FvisitObject 15 produces "where FEntryID=15".
                string strsql1 = @"
                update " + Table + " set FLastFollowUpDate=getdate() where " + (FVisitType == (int)EnumBillKey.CRM_CustContact ? "FEntryID" : "FID") + "=" + FvisitObject.ToString() + @"
                ";//动态传字段名，字符串后面需要加上空格
                sqlList.Add(new object[] { Guid.NewGuid(), strsql1 }, null);
            }

            //上传图片
            if (ImagePaths.Length > 0 && ImagePaths != "null")
            {
                // For "a.jpg,b.jpg" this builds "select {0},@Images0" and "union all select
                // {0},@Images1", so one insert adds both rows.
                string strsql2 = "";
                List<SqlParameter> parameters1 = new List<SqlParameter>();
                var list = ImagePaths.Split(',');
                for (int i = 0; i < list.Length; i++)
                {
                    if (strsql2 == "")
                    {
                        // The {0} is never filled in here; it takes the FWorkCircleID column, so
                        // ActionSaveData must supply the new post's ID.
                        strsql2 = @"select {0},@Images" + i.ToString() + Environment.NewLine;
                    }
                    else
                    {
                        strsql2 += @"union all select {0},@Images" + i.ToString() + Environment.NewLine;
                    }
                    // The index suffix keeps every parameter name unique inside the single
                    // combined statement.
                    parameters1.Add(new SqlParameter("@Images" + i.ToString(), list[i]));
                }
                if (strsql2 != "")
                {
                    strsql2 = @"insert into crm_ImagePath(FWorkCircleID,FUrl) " + strsql2;
                    sqlList.Add(new object[] { Guid.NewGuid(), strsql2 }, parameters1.ToArray());
                }
            }
            //上传附件
            if (elist.Length != 0)
            {
                string strsql3 = "";
                List<SqlParameter> parameters2 = new List<SqlParameter>();
                for (int i = 0; i < elist.Length; i++)
                {
                    if (strsql3 == "")
                    {
                        // Each attachment adds four parameters sharing one index suffix, in the
                        // same column order as the insert list.
                        strsql3 = @"select {0},@FFileName" + i.ToString() + ",@FFileIcon" + i.ToString() + ",@FUrl" + i.ToString() + ",@FFileSize" + i.ToString() + Environment.NewLine;
                    }
                    else
                    {
                        strsql3 += @"union all select {0},@FFileName" + i.ToString() + ",@FFileIcon" + i.ToString() + ",@FUrl" + i.ToString() + ",@FFileSize" + i.ToString() + Environment.NewLine;
                    }
                    parameters2.Add(new SqlParameter("@FFileName" + i.ToString(), elist[i].FFileName));
                    parameters2.Add(new SqlParameter("@FFileIcon" + i.ToString(), elist[i].FFileIcon));
                    parameters2.Add(new SqlParameter("@FUrl" + i.ToString(), elist[i].FUrl));
                    parameters2.Add(new SqlParameter("@FFileSize" + i.ToString(), elist[i].FFileSize));
                }
                if (strsql3 != "")
                {
                    strsql3 = @"insert into crm_EnclosurePath(FWorkCircleID,FFileName,FFileIcon,FUrl,FFileSize) " + strsql3;
                    sqlList.Add(new object[] { Guid.NewGuid(), strsql3 }, parameters2.ToArray());
                }
            }

            //消息提醒--@的用户
            if (AtUserID.Length > 0)
            {
                string strsql4 = "";
                List<SqlParameter> parameters3 = new List<SqlParameter>();
                // Each comma-separated user ID becomes one unread '@' message row for the new
                // post.
                var list4 = AtUserID.Split(',');
                for (int i = 0; i < list4.Length; i++)
                {
                    if (strsql4 == "")
                    {
                        strsql4 = @"select @str" + i.ToString() + ",{0},@Time,'false','@'" + Environment.NewLine;
                    }
                    else
                    {
                        strsql4 += @"union all select @str" + i.ToString() + ",{0},@Time,'false','@'" + Environment.NewLine;
                    }
                    parameters3.Add(new SqlParameter("@str" + i.ToString(), list4[i]));
                }
                // A single @Time is added after the loop and shared by every row of the combined
                // insert.
                parameters3.Add(new SqlParameter("@Time", DateTime.Now));
                if (strsql4 != "")
                {
                    strsql4 = @"insert into crm_Message(FUserID,FWorkCircleID,FDateTime,FIsRead,FMessageType) " + strsql4;
                    sqlList.Add(new object[] { Guid.NewGuid(), strsql4 }, parameters3.ToArray());
                }
            }
            // ActionSaveData runs the post insert together with the queued statements; its result
            // is returned to the caller whether or not it is numeric.
            var resStr = sqlHelper.ActionSaveData(strSql, parameters, sqlList);
            try
            {
                // Only a positive numeric result writes the operation log. A non-numeric result
                // throws in Convert.ToInt32, and the catch lets the raw result through unchanged.
                if (Convert.ToInt32(resStr) > 0)
                {
                    //新增操作记录
                    OperationLog(FVisitType, FvisitObject.ToString(), FUserID, "新增活动记录");
                }
            }
            catch (Exception)
            {
            }

            return resStr.ToString();
        }

        /// <summary>
        /// 转发工作圈
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FWorkCircleID"></param>
        /// <param name="Content"></param>
        /// <returns></returns>
        public string ForwardWorkCircle(int FUserID, int FWorkCircleID, string Content, string AtUserID, int OpenType)
        {
            // A forward may carry no text of its own, so only non-blank text is checked.
            if (Content != null && Content.Trim() != "")
            {
                var isSuccess = TextSecCheck(Content);
                if (isSuccess.Code != "ok")
                {
                    return isSuccess.Result.ToString();
                }
            }

            Dictionary<object[], SqlParameter[]> sqlList = new Dictionary<object[], SqlParameter[]>();
            // The forward is a new crm_WorkCircle row with FIsForward 1 and FForwardID pointing at
            // the original, and a fixed source port.
            string strSql = @"
            insert into crm_WorkCircle(FUserID,FContent,FShowObject,FDateTime,FLikeNum,FForwardNum,FIsForward,FForwardID,FFromPort,FOpenType) values(@FUserID,@Content,0,getdate(),0,0,1,@FForwardID,'浏览器',@FOpenType)";
            SqlParameter[] parameters = {
                    new SqlParameter("@FUserID", FUserID),
                    new SqlParameter("@FForwardID", FWorkCircleID),
                    new SqlParameter("@Content", Content),
                    new SqlParameter("@FOpenType", OpenType)
                };
            sqlList.Add(new object[] { Guid.NewGuid(), strSql }, parameters);

            //消息提醒
            strSql = @"
            insert into crm_Message(FUserID,FWorkCircleID,FDateTime,FIsRead,FMessageType)
            select FUserID," + FWorkCircleID.ToString() + ",getdate(),0,'转发' from crm_WorkCircle where FID=" + FWorkCircleID.ToString();
            sqlList.Add(new object[] { Guid.NewGuid(), strSql }, null);

            return sqlHelper.ExecuteSqlTranParas(sqlList);
        }

        /// <summary>
        /// 查询单条活动记录，评论与点赞
        /// </summary>
        public DataSet QueryOneActivityRecord(int FID, int FUserID)
        {
            // Returns five tables in order: the post with its department name, top-level comments,
            // replies, attachments and images. Any leftover #ActivityRecord is dropped first so a
            // repeat run on the same connection can create it again. IsDelete is 1 when the viewer
            // wrote the post. Visit number, name and department come from the lead, customer or
            // service-request join depending on FVisitType, and from the contact otherwise.
            string strSql = @"
            if object_id('tempdb..#ActivityRecord') is not null Begin 
            drop table #ActivityRecord 
            End 
            if object_id('tempdb..#dept') is not null Begin 
            drop table #dept 
            End 
            --查询单条记录
            select tt.*,t2.FName,isnull(t3.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrl,
            (case tt.FUserID when @FUserID then 1 else 0 end) IsDelete,
            case tt.FVisitType when 56 then t6.FNumber when 53 then t7.FNumber when 63 then t17.FServiceNo else '' end as FVisitNumber,
            case tt.FVisitType when 56 then t6.FName when 53 then t7.FName when 63 then t18.FName else t14.FName end as FVisitName,
            case tt.FVisitType when 56 then t6.FToDeptID when 53 then t7.FToDeptID when 63 then t18.FToDeptID else t14.FToDeptID end as FVisitDeptID,
            t10.FName FOpenTypeName,
			t13.FName FTypeName,
            ROW_NUMBER()over(order by tt.FDateTime desc) num
            into #ActivityRecord from crm_WorkCircle tt 
            left join t_User t2 on tt.FUserID=t2.FID 
            left join crm_User t3 on tt.FUserID=t3.FID 
            left join crm_SaleLead t6 on tt.FvisitObject=t6.FID
            left join crm_Customer t7 on tt.FVisitObject=t7.FID
            left join crm_OrgStructure t10 on t10.FID=tt.FOpenType 
            left join (select t11.FNumber,t11.FName from t_SubMessage t11 inner join t_ItemClass t12 on t11.FItemClassID=t12.FID where t12.FBillID=23 and t12.FKey=1013) t13 on t13.FNumber=tt.FType
            left join crm_CustContact t14 on tt.FvisitObject=t14.FEntryID
            left join crm_WorkServiceReq t17 on tt.FvisitObject=t17.FID
            left join crm_customer t18 on t17.FServiceCustID=t18.FID
            where tt.FID=@FID 
			select t1.*,t2.FName FDeptName from #ActivityRecord t1 left join crm_OrgStructure t2 on t1.FVisitDeptID=t2.FID
            --一级评论
			select t1.*,t2.FName,isnull(t4.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrlOne,
			case FUserID when @FUserID then 1 when (select FUserID from crm_WorkCircle where FID=t1.FWorkCircleID) then 1 else 0 end CanDelete
			from crm_WorkCircleComment t1 
			left join t_User t2 on t1.FUserID=t2.FID 
			left join crm_User t4 on t4.FID=t1.FUserID
			where t1.FWorkCircleID=@FID and (FReplyID is null or FReplyID=0)
            --二级评论
            select t1.*,t2.FName,t3.FName FReplyUserName,isnull(t4.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrlOne,
            isnull(t5.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrlTwo,
			case FUserID when @FUserID then 1 when (select FUserID from crm_WorkCircle where FID=t1.FWorkCircleID) then 1 else 0 end CanDelete
			from crm_WorkCircleComment t1 
			left join t_User t2 on t1.FUserID=t2.FID 
			left join t_User t3 on t3.FID=t1.FReplyUserID
			left join crm_User t4 on t4.FID=t1.FUserID
			left join crm_User t5 on t5.FID=t1.FReplyUserID
			where t1.FWorkCircleID=@FID and (FReplyID is not null and FReplyID<>0)
            --查询附件 
            select * from crm_EnclosurePath where FWorkCircleID=@FID
            --查询图片路径  
            select * from crm_ImagePath where FWorkCircleID=@FID
            
			drop table #ActivityRecord
            ";
            SqlParameter[] parameters = { new SqlParameter("@FUserID", FUserID), new SqlParameter("@FID", FID) };
            return sqlHelper.GetDataSet(strSql, parameters, CommandType.Text);
        }

        /// <summary>
        /// 删除工作圈(相关的也要删除)
        /// </summary>
        /// <param name="FWorkCircleID"></param>
        /// <param name="FUserID"></param>
        public string DeleteWorkCircle(string FWorkCircleID, int FUserID)
        {
            // Keeps only entries that parse as integers, so " 12, x,7" becomes "12,7" before being
            // placed into the IN lists.
            FWorkCircleID = string.Join(",", (FWorkCircleID ?? "").Split(',').Select(s => { int id; return int.TryParse(s.Trim(), out id) ? id.ToString() : null; }).Where(s => s != null));
            Dictionary<object[], SqlParameter[]> sqlList = new Dictionary<object[], SqlParameter[]>();

            // This subquery limits every child delete to posts the caller owns, so IDs of other
            // users' posts remove nothing.
            string ownedIds = "select FID from crm_WorkCircle where FID in(" + FWorkCircleID + ") and FUserID=" + FUserID.ToString();
            // Child rows are deleted before the post because ownedIds reads crm_WorkCircle;
            // deleting the posts first would leave the subquery empty and orphan the children.
            string strsql = "delete from crm_WorkCircleComment where FWorkCircleID in(" + ownedIds + ") ";
            sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);
            strsql = "delete from crm_Like where FWorkCircleID in(" + ownedIds + ") ";
            sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);
            strsql = " delete from crm_Collection where FWorkCircleID in(" + ownedIds + ") ";
            sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);
            strsql = "  delete from crm_EnclosurePath where FWorkCircleID in(" + ownedIds + ") ";
            sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);
            strsql = " delete from crm_ImagePath where FWorkCircleID in(" + ownedIds + ") ";
            sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);
            strsql = "delete from crm_Message where FWorkCircleID in(" + ownedIds + ")  ";
            sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);
            // The post delete repeats the ownership filter, and all seven statements run in one
            // transaction.
            strsql = "delete from crm_WorkCircle where FID in(" + FWorkCircleID + ") and FUserID=" + FUserID.ToString();
            sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);
            return sqlHelper.ExecuteSqlTranParas(sqlList);
        }

        #endregion

        #region 评论
        /// <summary>
        /// 评论
        /// </summary>
        /// <param name="FWorkCircleID"></param>
        /// <param name="FUserID"></param>
        /// <param name="Content"></param>
        /// <param name="FReplyID">为空就是评论，有值就为回复</param>
        /// <param name="FReplyUserID"></param>
        /// <param name="CommentType">评论类型：评论or回复</param>
        /// <returns></returns>
        public string Comment(int FWorkCircleID, int FUserID, string Content, int FReplyID, int FReplyUserID, string CommentType)
        {
            // A zero user ID is treated as a lost login and rejected before the content check.
            if (FUserID == 0)
            {
                return "数据异常，请尝试重新登录";
            }
            var isSuccess = TextSecCheck(Content);
            if (isSuccess.Code != "ok")
            {
                return isSuccess.Result.ToString();
            }
            // Single quotes are doubled because the content is embedded directly in a quoted SQL
            // literal.
            string safeContent = (Content ?? "").Replace("'", "''");
            string strsql = "";
            if (CommentType == "回复")
            {
                // A reply ('回复') stores the parent comment and the replied-to user. A top-level
                // comment ('评论') stores NULL for both, and any other type is refused.
                strsql = @"insert into crm_WorkCircleComment(FWorkCircleID,FUserID,FContent,FDateTime,FReplyID,FReplyUserID,FFromPort) values('" + FWorkCircleID.ToString() + @"','" + FUserID.ToString() + @"','" + safeContent + @"','" + DateTime.Now.ToString() + @"','" + FReplyID.ToString() + @"','" + FReplyUserID.ToString() + @"','微信小程序') " + Environment.NewLine;
            }
            else if (CommentType == "评论")
            {
                strsql = @"insert into crm_WorkCircleComment(FWorkCircleID,FUserID,FContent,FDateTime,FReplyID,FReplyUserID,FFromPort) values('" + FWorkCircleID.ToString() + @"','" + FUserID.ToString() + @"','" + safeContent + @"','" + DateTime.Now.ToString() + @"',null,null,'微信小程序') " + Environment.NewLine;
            }
            else
            {
                return "参数异常";
            }
            // The message row records the commenter's own ID with type '回复'. The timestamp is
            // written as text in the current culture's format.
            strsql += string.Format(@"insert into crm_Message(FUserID,FWorkCircleID,FDateTime,FIsRead,FMessageType) values('{0}','{1}','{2}','0','回复') ", FUserID, FWorkCircleID, DateTime.Now);
            try
            {
                // Both inserts run as one batch, so any affected rows count as success. An
                // exception's message is returned as the result instead of being thrown.
                return sqlHelper.ExecuteNonQuery(strsql, CommandType.Text) > 0 ? "OK" : "保存失败";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 删除评论
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FWorkCircleID"></param>
        /// <param name="FID">评论id</param>
        /// <returns></returns>
        public string DeleteComment(int FUserID, int FWorkCircleID, int FID)
        {
            Dictionary<object[], SqlParameter[]> sqlList = new Dictionary<object[], SqlParameter[]>();
            // Removes the comment and its direct replies, but only when the comment belongs to
            // this post and the caller wrote it or owns the post; otherwise the EXISTS check
            // removes nothing.
            string strsql = string.Format(@"delete from crm_WorkCircleComment where (FID='{0}' or FReplyID='{0}') and exists(select 1 from crm_WorkCircleComment where FID='{0}' and FWorkCircleID={2} and (FUserID='{1}' or '{1}'=(select FUserID from crm_WorkCircle where FID={2}))) " + Environment.NewLine, FID, FUserID, FWorkCircleID);
            sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);
            // Removes every '回复' message for this user and post, not only the one for the deleted
            // comment.
            strsql = string.Format(@"delete from crm_Message where FUserID={0} and FWorkCircleID={1} and FMessageType='回复' ", FUserID, FWorkCircleID);
            sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);
            return sqlHelper.ExecuteSqlTranParas(sqlList);
        }
        #endregion

        #region 关注与取消关注
        /// <summary>
        /// Deletes the follow pair first, then recounts the follower's FollowNum and the followed
        /// user's FansNum from crm_Follow, all in one transaction. An update only changes an
        /// existing crm_Fans row.
        /// </summary>
        public string CancelFollow(int FUserID, int FollowUserID)
        {
            Dictionary<object[], SqlParameter[]> sqlList = new Dictionary<object[], SqlParameter[]>();
            string strSql = "delete from crm_Follow where FUserID=" + FUserID.ToString() + " and FollowUserID=" + FollowUserID.ToString();
            sqlList.Add(new object[] { Guid.NewGuid(), strSql }, null);
            strSql = "update crm_Fans set FollowNum=(select COUNT(1) from crm_Follow where FUserID=" + FUserID.ToString() + ") where FUserID=" + FUserID.ToString();
            sqlList.Add(new object[] { Guid.NewGuid(), strSql }, null);
            strSql = "update crm_Fans set FansNum=(select COUNT(1) from crm_Follow where FollowUserID=" + FollowUserID.ToString() + ") where FUserID=" + FollowUserID.ToString();
            sqlList.Add(new object[] { Guid.NewGuid(), strSql }, null);
            return sqlHelper.ExecuteSqlTranParas(sqlList);
        }

        public string AddFollow(int FUserID, int FollowUserID)
        {
            // A pair that already exists returns "OK" without writing, so repeated calls add no
            // duplicate row.
            string strsql = "select count(1) from crm_Follow where FUserID=" + FUserID.ToString() + " and FollowUserID=" + FollowUserID.ToString();
            if (sqlHelper.ExecuteScalar(strsql, null) < 1)
            {
                Dictionary<object[], SqlParameter[]> sqlList = new Dictionary<object[], SqlParameter[]>();
                strsql = "insert into crm_Follow(FUserID,FollowUserID) values(" + FUserID.ToString() + "," + FollowUserID.ToString() + ")";
                sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);

                // If the follower has no crm_Fans row, one is created with FollowNum 1; otherwise
                // the count is recomputed inside the transaction, after the insert, so it includes
                // the new pair.
                strsql = @"
                       if((select COUNT(1) from crm_Fans where FUserID=" + FUserID.ToString() + @")>0)
                           update crm_Fans set FollowNum=(select COUNT(1) from crm_Follow where FUserID=" + FUserID.ToString() + ") where FUserID=" + FUserID.ToString() + @"
                       else
                           insert into crm_Fans(FUserID,FansNum,FollowNum) values(" + FUserID.ToString() + @",0,1)
                    ";
                sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);

                // The followed user's FansNum is recomputed the same way, or a row is created with
                // FansNum 1 and FollowNum 0.
                strsql = @"
                       if((select COUNT(1) from crm_Fans where FUserID=" + FollowUserID.ToString() + @")>0)
                           update crm_Fans set FansNum=(select COUNT(1) from crm_Follow where FollowUserID=" + FollowUserID.ToString() + ") where FUserID=" + FollowUserID.ToString() + @"
                       else
                           insert into crm_Fans(FUserID,FansNum,FollowNum) values(" + FollowUserID.ToString() + @",1,0)
                    ";
                sqlList.Add(new object[] { Guid.NewGuid(), strsql }, null);
                return sqlHelper.ExecuteSqlTranParas(sqlList);
            }
            return "OK";
        }
        #endregion

        #region 查询队团成员
        public DataSet QueryTeamMember(int ID, int FBillID)
        {
            // SetBillTableName fills Table and TeamTable, which are both concatenated into the
            // query below.
            SetBillTableName(FBillID);
            string strField = FBillID==(int)EnumBillKey.CRM_CustContact?"FEntryID":"FID";
            // Team rows with FUserID 0 are excluded from the member list, and members without a
            // role are labelled '普通成员'. When the bill record exists, its FToUser is added as '负责人'
            // with FPower 999 and FBan 0. That owner row takes plant area and division from the
            // FUserID 0 team row.
            string strSql = @"
            if object_id('tempdb..#team') is not null Begin 
            drop table #team 
            End 
            
            select t1.FUserID,t2.FName,t1.FPower,t3.FHeadPortraitUrl,isnull(t4.FName,'普通成员') FRoleName,t1.FPlantArea,t1.FDivision,t1.FBan into #team 
            from " + TeamTable + @" t1 
            left join t_User t2 on t1.FUserID=t2.FID 
            left join crm_User t3 on t2.FID=t3.FID
            left join crm_TeamRole t4 on t1.FTeamRole=t4.FID
            where t1.FID=@FID and t1.FUserID!=0
            if((select count(1) from " + Table + " where "+ strField + @"=@FID)>0)
            begin
                insert into #team
                select t1.FToUser FUserID,t2.FName,999 FPower,ISNULL(t3.FHeadPortraitUrl,'https://crm.example/images/employee_default_120_120.png') FHeadPortraitUrl,
                '负责人',t4.FPlantArea,t4.FDivision,0
                from " + Table + @" t1 
                left join t_User t2 on t1.FToUser=t2.FID
                left join crm_User t3 on t1.FToUser=t3.FID 
				left join " + TeamTable + @" t4 on t1.FID=t4.FID and t4.FUserID=0
                where t1."+ strField + @"=@FID  
            end
            
            select * from #team
            
            drop table #team 
            ";
            SqlParameter[] parameters = { new SqlParameter("@FID", ID) };
            return sqlHelper.GetDataSet(strSql, parameters, CommandType.Text);
        }
        #endregion

        #region 新建客户时验证数据合法性
        /// <summary>
        /// 验证客户名称或地址是否重复
        /// </summary>
        /// <param name="json">客户数据</param>
        /// <param name="QeuryType">查询类型</param>
        /// <returns></returns>
        public string QueryCustomerNameOrAddress(Newtonsoft.Json.Linq.JObject json, string QeuryType)
        {
            // A missing or empty cat_PCC becomes "0,0,0" so the three indexed Split parts below
            // always exist; address defaults to an empty string.
            json["cat_PCC"] = json["cat_PCC"] == null ? "0,0,0" : json["cat_PCC"].ToString() == "" ? "0,0,0" : json["cat_PCC"].ToString();
            json["address"] = json["address"] == null ? "" : json["address"].ToString();
            string strsql = @"
            select count(1) from crm_customer where FName=@Name
            select count(1) from crm_customer where
            (FProvince=@Province 
            and FCounty=@County 
            and FCity=@City 
            and (FAddress=@Address 
            or FMapLocation=@Address )
            )
            ";
            // Parts of cat_PCC are read in province, city, county order: index 0 is province, 1 is
            // city and 2 is county.
            SqlParameter[] parameters = {
                    new SqlParameter("@Name", QeuryType == "customer" ? json["name"].ToString() : json["CompanyName"].ToString()),
                    new SqlParameter("@Province", json["cat_PCC"].ToString().Split(',')[0]),
                    new SqlParameter("@County", json["cat_PCC"].ToString().Split(',')[2]),
                    new SqlParameter("@City", json["cat_PCC"].ToString().Split(',')[1]),
                    new SqlParameter("@Address", json["address"].ToString())
                };
            DataSet ds = sqlHelper.GetDataSet(strsql, parameters, CommandType.Text);
            // A name match wins: "name" is returned even if the address also matches. Otherwise
            // "address" is returned when province, city and county match and the address equals
            // FAddress or FMapLocation, and "" when nothing matches.
            if (Convert.ToInt32(ds.Tables[0].Rows[0][0]) <= 0)
            {
                if (Convert.ToInt32(ds.Tables[1].Rows[0][0]) <= 0)
                {
                    return "";
                }
                else
                {
                    return "address";
                }
            }
            else
            {
                return "name";
            }
        }
        #endregion

        #region 获取类型数据
        /// <summary>
        /// 获取类型数据
        /// </summary>
        public DataSet GetRecordType()
        {
            // Lists the same type items that QueryOneActivityRecord joins for FTypeName, as id and
            // name pairs, excluding '现场技术服务'.
            var strSql = "select tt.FNumber id,tt.FName name from t_SubMessage tt inner join t_ItemClass t1 on tt.FItemClassID=t1.FID where t1.FBillID=23 and t1.FKey=1013 and tt.FName<>'现场技术服务'";
            return sqlHelper.GetDataSet(strSql, null, CommandType.Text);
        }
        #endregion
    }
}
