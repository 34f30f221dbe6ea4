/*
 * Serves a CRM client API for work-circle posts, field-visit posting, customer lists and
 * action-permission checks. Each method builds a T-SQL batch with SqlParameters and runs it
 * through the class member sqlHelper, or delegates to _public.GetListData. Every method except
 * QueryActionJurisdiction wraps its outcome in an ApiResult and serializes it with JsonHelper.
 * GetDynamicList is the longest path: it builds a #dept temp table of org nodes around the user,
 * fills a ranked #table from the chosen filter, and pages it. It then hands three result sets to
 * AssembleWorkCircle. The SQL statements in a batch depend on running in order on one connection,
 * because the temp tables are created and dropped inside the same batch.
 */
using DorveLio.Help;
using DorveLio.Module;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DorveLio.BLL
{
    public partial class BLL_CRMApiServer
    {
        #region 首页动态
        /// <summary>
        /// Client pages are 1-based and QueryType chooses one filter branch. The batch returns
        /// three result sets in order: the page of posts, their attachments and their images. Any
        /// exception becomes Code "showMessage" with the exception text in Result; otherwise Code
        /// is "ok".
        /// </summary>
        public string GetDynamicList(int pageIndex, int FUserID, string QueryType, int ThirdManID)
        {
            ApiResult r = new ApiResult();
            try
            {
                // Converts the page to 0-based. For example, pageIndex 3 becomes 2, so SkipNum is
                // 20 and rows numbered 21 to 30 come back. A pageIndex of 0 stays 0, so it gives
                // the same first page as 1.
                if (pageIndex != 0)
                {
                    pageIndex--;
                }
                // Removes a #table left over on the same connection, because the SELECT ... INTO
                // #table further down fails if the object already exists.
                string strSql = @"if object_id('tempdb..#table') is not null Begin 
                    drop table #table 
                    End ";
                // Two recursive CTEs start from the org nodes the user belongs to. The first walks
                // down to child nodes (U.FParentID=T.FID) and creates #dept. The second walks up
                // to ancestors (U.FID=T.FParentID) and appends them, so the user's own nodes
                // appear twice. A post's FOpenType is later matched against these ids: 0 means
                // public, and any other value makes the post visible only when it equals one of
                // these nodes.
                strSql += @"
--下级
;WITH T
AS( 
    SELECT t1.FID,t1.FParentID,0 L from crm_OrgStructure t1 inner join crm_OrgStructureEntry t2 on t1.FID=t2.FID where t2.FUserID=@FUserID
    UNION ALL 
    SELECT U.FID,U.FParentID,L+1   
    FROM crm_OrgStructure U INNER JOIN T ON U.FParentID=T.FID  
)
SELECT FID into #dept FROM T t1 
--上级
;WITH T
AS( 
    SELECT t1.FID,t1.FParentID,0 L FROM crm_OrgStructure t1 inner join crm_OrgStructureEntry t2 on t1.FID=t2.FID where t2.FUserID=@FUserID
    UNION ALL 
    SELECT U.FID,U.FParentID,L+1   
    FROM crm_OrgStructure U INNER JOIN T ON U.FID=T.FParentID
)
--合并所有上下级
insert into #dept(FID) 
select FID from T 
";
                // Every branch selects into #table the same core columns. FIsLike and IsCollection
                // are the caller's like and collection counts, and IsDelete is 1 only for the
                // caller's own posts. num is ROW_NUMBER by newest FDateTime and drives paging. The
                // visit object number and name come from crm_SaleLead when FVisitType is 0 or 56,
                // and otherwise from crm_Customer. This branch lists the caller's own posts with
                // no department visibility test.
                if (QueryType == "我的发布")
                {
                    strSql += @"select tt.*,t2.FName,t3.FHeadPortraitUrl,
(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID and FUserID=@FUserID) FIsLike,
(select count(1) from crm_Collection where FWorkCircleID=tt.FID and FUserID=@FUserID) IsCollection,
(case tt.FUserID when @FUserID then 1 else 0 end) IsDelete,
ROW_NUMBER()over(order by tt.FDateTime desc) num ,
t4.FUserID ForwardUserID,t5.FName ForwardUserName,t4.FContent ForwardContent,
case when tt.FVisitType in(0,56) then t6.FNumber else t7.FNumber end as FVisitNumber,
case when tt.FVisitType in(0,56) then t6.FName else t7.FName end as FVisitName
into #table from  crm_WorkCircle tt 
left join t_User t2 on tt.FUserID=t2.FID 
left join crm_User t3 on tt.FUserID=t3.FID  
left join crm_WorkCircle t4 on tt.FForwardID=t4.FID
left join t_User t5 on t4.FUserID=t5.FID
left join crm_SaleLead t6 on tt.FvisitObject=t6.FID
left join crm_Customer t7 on tt.FVisitObject=t7.FID
where tt.FUserID=@FUserID 
order by tt.FDateTime desc --我发出的 
";
                }
                else if (QueryType == "我的关注")
                {
                    // Takes posts by users the caller follows in crm_Follow, limited to public
                    // posts or posts opened to one of the caller's #dept nodes.
                    strSql += @"
select tt.*,t2.FName,t3.FHeadPortraitUrl,
(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID and FUserID=@FUserID) FIsLike,
(select count(1) from crm_Collection where FWorkCircleID=tt.FID and FUserID=@FUserID) IsCollection,
(case tt.FUserID when @FUserID then 1 else 0 end) IsDelete,
ROW_NUMBER()over(order by tt.FDateTime desc) num,
t4.FUserID ForwardUserID,t5.FName ForwardUserName,t4.FContent ForwardContent,
case when tt.FVisitType in(0,56) then t6.FNumber else t7.FNumber end as FVisitNumber,
case when tt.FVisitType in(0,56) then t6.FName else t7.FName end as FVisitName
into #table from  crm_WorkCircle tt left join t_User t2 on tt.FUserID=t2.FID 
left join crm_User t3 on tt.FUserID=t3.FID 
left join crm_WorkCircle t4 on tt.FForwardID=t4.FID
left join t_User t5 on t4.FUserID=t5.FID
left join crm_SaleLead t6 on tt.FvisitObject=t6.FID
left join crm_Customer t7 on tt.FVisitObject=t7.FID
where exists(select FollowUserID from crm_Follow where FUserID=@FUserID and FollowUserID=tt.FUserID) 
and (tt.FOpenType=0 or exists(select FID from #dept where FID=tt.FOpenType)) 
order by tt.FDateTime desc --我关注的 
";
                }
                else if (QueryType == "我的收藏")
                {
                    // Takes posts the caller has collected in crm_Collection, using the same
                    // visibility rule as the other filtered branches.
                    strSql += @"
select tt.*,t2.FName,t3.FHeadPortraitUrl,
(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID and FUserID=@FUserID) FIsLike,
(select count(1) from crm_Collection where FWorkCircleID=tt.FID and FUserID=@FUserID) IsCollection,
(case tt.FUserID when @FUserID then 1 else 0 end) IsDelete,
ROW_NUMBER()over(order by tt.FDateTime desc) num,
t4.FUserID ForwardUserID,t5.FName ForwardUserName,t4.FContent ForwardContent,
case when tt.FVisitType in(0,56) then t6.FNumber else t7.FNumber end as FVisitNumber,
case when tt.FVisitType in(0,56) then t6.FName else t7.FName end as FVisitName
into #table from  crm_WorkCircle tt 
left join t_User t2 on tt.FUserID=t2.FID 
left join crm_User t3 on tt.FUserID=t3.FID  
left join crm_WorkCircle t4 on tt.FForwardID=t4.FID
left join t_User t5 on t4.FUserID=t5.FID
left join crm_SaleLead t6 on tt.FvisitObject=t6.FID
left join crm_Customer t7 on tt.FVisitObject=t7.FID
where exists(select FWorkCircleID from crm_Collection where FUserID=@FUserID and FWorkCircleID=tt.FID) 
and (tt.FOpenType=0 or exists(select FID from #dept where FID=tt.FOpenType)) 
order by tt.FDateTime desc --我收藏的 
";
                }
                else if (QueryType == "回复" || QueryType == "点赞" || QueryType == "@")
                {
                    // Starts from the caller's crm_Message rows whose FMessageType equals
                    // QueryType, one of the three accepted values, so each message gives one row.
                    // The branch also exposes the message time and read flag. If the linked post
                    // is missing, tt.FOpenType is null, neither visibility test holds, and that
                    // message drops out.
                    strSql += @"
select tt.*,t2.FName,t3.FHeadPortraitUrl,
(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID and FUserID=@FUserID) FIsLike,
(select count(1) from crm_Collection where FWorkCircleID=tt.FID and FUserID=@FUserID) IsCollection,
(case tt.FUserID when @FUserID then 1 else 0 end) IsDelete,
t1.FDateTime FMessageDateTime,t1.FIsRead FMessageIsRead,
ROW_NUMBER()over(order by tt.FDateTime desc) num,
t4.FUserID ForwardUserID,t5.FName ForwardUserName,t4.FContent ForwardContent,
case when tt.FVisitType in(0,56) then t6.FNumber else t7.FNumber end as FVisitNumber,
case when tt.FVisitType in(0,56) then t6.FName else t7.FName end as FVisitName
into #table from  crm_Message t1 left join crm_WorkCircle tt on t1.FWorkCircleID=tt.FID 
left join t_User t2 on tt.FUserID=t2.FID 
left join crm_User t3 on tt.FUserID=t3.FID
left join crm_WorkCircle t4 on tt.FForwardID=t4.FID
left join t_User t5 on t4.FUserID=t5.FID
left join crm_SaleLead t6 on tt.FvisitObject=t6.FID
left join crm_Customer t7 on tt.FVisitObject=t7.FID
where t1.FUserID=@FUserID and t1.FMessageType='" + QueryType + @"' 
and (tt.FOpenType=0 or exists(select FID from #dept where FID=tt.FOpenType))
order by tt.FDateTime desc 
";
                }
                else if (QueryType == "Ta的")
                {
                    // Lists posts written by ThirdManID, filtered by what the caller is allowed to
                    // see through #dept.
                    strSql += @"
select tt.*,t2.FName,t3.FHeadPortraitUrl,
(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID and FUserID=@FUserID) FIsLike,
(select count(1) from crm_Collection where FWorkCircleID=tt.FID and FUserID=@FUserID) IsCollection,
(case tt.FUserID when @FUserID then 1 else 0 end) IsDelete,
ROW_NUMBER()over(order by tt.FDateTime desc) num,
t4.FUserID ForwardUserID,t5.FName ForwardUserName,t4.FContent ForwardContent,
case when tt.FVisitType in(0,56) then t6.FNumber else t7.FNumber end as FVisitNumber,
case when tt.FVisitType in(0,56) then t6.FName else t7.FName end as FVisitName
into #table from  crm_WorkCircle tt 
left join t_User t2 on tt.FUserID=t2.FID 
left join crm_User t3 on tt.FUserID=t3.FID
left join crm_WorkCircle t4 on tt.FForwardID=t4.FID
left join t_User t5 on t4.FUserID=t5.FID
left join crm_SaleLead t6 on tt.FvisitObject=t6.FID
left join crm_Customer t7 on tt.FVisitObject=t7.FID
where tt.FUserID=" + ThirdManID.ToString() + @" and (tt.FOpenType=0 or exists(select FID from #dept where FID=tt.FOpenType))
order by tt.FDateTime desc --他发出的 
";
                }
                else if (QueryType == "Ta@")
                {
                    // Takes the caller's '@' messages that point at posts written by ThirdManID,
                    // including the message time and read flag, under the usual visibility rule.
                    strSql += @"
select tt.*,t2.FName,t3.FHeadPortraitUrl,
(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID and FUserID=@FUserID) FIsLike,
(select count(1) from crm_Collection where FWorkCircleID=tt.FID and FUserID=@FUserID) IsCollection,
(case tt.FUserID when @FUserID then 1 else 0 end) IsDelete,
t1.FDateTime FMessageDateTime,t1.FIsRead FMessageIsRead,
ROW_NUMBER()over(order by tt.FDateTime desc) num,
t4.FUserID ForwardUserID,t5.FName ForwardUserName,t4.FContent ForwardContent,
case when tt.FVisitType in(0,56) then t6.FNumber else t7.FNumber end as FVisitNumber,
case when tt.FVisitType in(0,56) then t6.FName else t7.FName end as FVisitName
into #table from  crm_Message t1 
left join crm_WorkCircle tt on t1.FWorkCircleID=tt.FID 
left join t_User t2 on tt.FUserID=t2.FID 
left join crm_User t3 on tt.FUserID=t3.FID
left join crm_WorkCircle t4 on tt.FForwardID=t4.FID
left join t_User t5 on t4.FUserID=t5.FID
left join crm_SaleLead t6 on tt.FvisitObject=t6.FID
left join crm_Customer t7 on tt.FVisitObject=t7.FID
where t1.FUserID=" + FUserID.ToString() + @" and t1.FMessageType='@' and tt.FUserID=" + ThirdManID.ToString() + @" 
and (tt.FOpenType=0 or exists(select FID from #dept where FID=tt.FOpenType))
order by tt.FDateTime desc 
";
                }
                else if (QueryType == "我的部门")
                {
                    // The two crm_OrgStructureEntry joins keep only posts whose author shares an
                    // org node with the caller. The filter also requires FOpenType to be a #dept
                    // node and has no FOpenType=0 alternative.
                    strSql += @"
select tt.*,t2.FName,t3.FHeadPortraitUrl,
(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID and FUserID=@FUserID) FIsLike,
(select count(1) from crm_Collection where FWorkCircleID=tt.FID and FUserID=@FUserID) IsCollection,
(case tt.FUserID when @FUserID then 1 else 0 end) IsDelete,
ROW_NUMBER()over(order by tt.FDateTime desc) num,
t4.FUserID ForwardUserID,t5.FName ForwardUserName,t4.FContent ForwardContent,
case when tt.FVisitType in(0,56) then t6.FNumber else t7.FNumber end as FVisitNumber,
case when tt.FVisitType in(0,56) then t6.FName else t7.FName end as FVisitName
into #table from  crm_WorkCircle tt 
left join t_User t2 on tt.FUserID=t2.FID 
left join crm_User t3 on tt.FUserID=t3.FID 
left join crm_WorkCircle t4 on tt.FForwardID=t4.FID
left join t_User t5 on t4.FUserID=t5.FID
left join crm_SaleLead t6 on tt.FvisitObject=t6.FID
left join crm_Customer t7 on tt.FVisitObject=t7.FID
inner join crm_OrgStructureEntry ss on ss.FUserID=t2.FID
inner join crm_OrgStructureEntry s0 on ss.FID=s0.FID and s0.FUserID=@FUserID
where exists(select FID from #dept where FID=tt.FOpenType)
order by tt.FDateTime desc --我的部门 
";
                }
                else if (QueryType == "外勤")
                {
                    // Takes field-visit posts with FVisitType 0, 1, 53 or 56. A post is visible
                    // when it is public, written by the caller, or opened to a #dept node.
                    strSql += @"
select tt.*,t2.FName,t3.FHeadPortraitUrl,
(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID and FUserID=@FUserID) FIsLike,
(select count(1) from crm_Collection where FWorkCircleID=tt.FID and FUserID=@FUserID) IsCollection,
(case tt.FUserID when @FUserID then 1 else 0 end) IsDelete,
ROW_NUMBER()over(order by tt.FDateTime desc) num,
t4.FUserID ForwardUserID,t5.FName ForwardUserName,t4.FContent ForwardContent,
case when tt.FVisitType in(0,56) then t6.FNumber else t7.FNumber end as FVisitNumber,
case when tt.FVisitType in(0,56) then t6.FName else t7.FName end as FVisitName
into #table from  crm_WorkCircle tt 
left join t_User t2 on tt.FUserID=t2.FID 
left join crm_User t3 on tt.FUserID=t3.FID 
left join crm_WorkCircle t4 on tt.FForwardID=t4.FID
left join t_User t5 on t4.FUserID=t5.FID
left join crm_SaleLead t6 on tt.FvisitObject=t6.FID
left join crm_Customer t7 on tt.FVisitObject=t7.FID 
where tt.FVisitType in(0,1,53,56) and(tt.FOpenType=0 or tt.FUserID=@FUserID or exists(select FID from #dept where FID=tt.FOpenType))
order by tt.FDateTime desc --外勤 
" + Environment.NewLine;
                }
                else
                {
                    // This is the default "all" feed, and its columns differ from the other
                    // branches. It joins both customer and sale-lead names and numbers separately.
                    // A subquery adds the forwarded post's address, coordinates, author name and
                    // avatar. FCommentNum counts only top-level comments, where FReplyID is null.
                    // AssembleWorkCircle receives whichever column shape the branch produced.
                    strSql += @"
select tt.*,tc.FName FCustomerName,tc.FNumber FCustomerNumber,ts.FName FSaleleadName,ts.FNumber FSaleleadNumber,t2.FName,t3.FHeadPortraitUrl,
t4.FName FForwardUserName,t4.FContent FForwardContent,t4.FAddress FForwardAddress,t4.FLongitude FForwardLongitude,t4.FLatitude FForwardLatitude,
t4.FHeadPortraitUrl FForwardUserHeadPortraitUrl,
(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID and FUserID=@FUserID) FIsLike,
(select count(1) from crm_Collection cc where FWorkCircleID=tt.FID and cc.FUserID=@FUserID) IsCollection,
(select count(1) from crm_WorkCircleComment t1 where t1.FWorkCircleID=tt.FID  and FReplyID is null) FCommentNum,
(case tt.FUserID when @FUserID then 1 else 0 end) IsDelete,
ROW_NUMBER()over(order by tt.FDateTime desc) num 
into #table from  crm_WorkCircle tt 
left join t_User t2 on tt.FUserID=t2.FID  
left join crm_User t3 on tt.FUserID=t3.FID 
left join (select t1.FID,t1.FContent,t1.FAddress,t1.FLongitude,t1.FLatitude,t2.FName,t3.FHeadPortraitUrl from crm_WorkCircle t1 left join t_User t2 on t1.FUserID=t2.FID left join crm_User t3 on t1.FUserID =t3.FID) t4 on tt.FForwardID=t4.FID 
left join crm_Customer tc on tt.FvisitObject=tc.FID 
left join crm_SaleLead ts on tt.FvisitObject=ts.FID  
where tt.FOpenType=0 or tt.FUserID=@FUserID or exists(select FID from #dept where FID=tt.FOpenType)
order by tt.FDateTime desc --全部 
";
                }
                // #dept is no longer needed once #table exists. The first result set is up to 10
                // rows with num above SkipNum; because num starts at 1, SkipNum 0 yields rows 1 to
                // 10.
                strSql += @" 
drop table #dept
select top 10 * from #table where num>@SkipNum ";
                // The second and third result sets return attachment rows and image rows. A row is
                // included when its FWorkCircleID matches a ranked post's FID or the FForwardID of
                // a ranked post, so files of forwarded originals come back too.
                strSql += Environment.NewLine + @"
--查询附件 
select * from crm_EnclosurePath t1 where exists(select top 10 FID from #table where (FID=t1.FWorkCircleID or FForwardID=t1.FWorkCircleID) and num>@SkipNum) 
--查询图片路径  
select * from crm_ImagePath t1 where exists(select top 10 FID from #table where (FID=t1.FWorkCircleID or FForwardID=t1.FWorkCircleID) and num>@SkipNum) 
drop table #table ";
                // A SkipNum of 10 * pageIndex matches the page size of 10 used in the TOP 10
                // selects.
                SqlParameter[] parameters = {
                        new SqlParameter("@FUserID", FUserID),
                        new SqlParameter("@SkipNum", 10 * pageIndex),
                        new SqlParameter("@ThirdManID", ThirdManID),
                        new SqlParameter("@QueryType", QueryType)
                };

                r.Code = "ok";
                // AssembleWorkCircle receives the whole DataSet and its output is serialized into
                // Result. That JSON text is serialized again as part of the ApiResult when the
                // method returns.
                r.Result = JsonHelper.ToJson(AssembleWorkCircle(sqlHelper.GetDataSet(strSql, parameters, CommandType.Text)));

            }
            catch (Exception ex)
            {
                r.Code = "showMessage";
                r.Result = ex.Message;
            }
            return JsonHelper.ToJson(r);
        }
        #endregion

        #region 删除单条外勤工作圈记录  
        /// <summary>
        /// 删除工作圈记录
        /// </summary>
        /// <param name="FWorkCircleID">工作圈ID</param>
        /// <returns></returns>
        public string DeleteOneWorkCircle(int FWorkCircleID, int FUserID)
        {
            // Runs one transaction. The post is deleted only when FUserID is its author. The batch
            // then counts rows still holding that id. When none remain, it deletes comments,
            // likes, collections, attachments, images and messages tied to the post. If another
            // user owns the post, the count stays 1 and nothing else is removed. Each @@ERROR is
            // added to @Error, and any nonzero total rolls everything back.
            string sql = @"
            begin transaction DeleteOneWorkCircle 
            declare @WorkCircleIsExistence int,@Error int=0; 
            delete from crm_WorkCircle where FID=@FWorkCircleID and FUserID=@FUserID   
            set @Error=@@ERROR
            select @WorkCircleIsExistence=count(1) from crm_WorkCircle where FID=@FWorkCircleID  
            if @WorkCircleIsExistence<1
            begin 
            	delete from crm_WorkCircleComment where FWorkCircleID=@FWorkCircleID  
            	set @Error=@Error+@@ERROR
                delete from crm_Like where FWorkCircleID=@FWorkCircleID  
            	set @Error=@Error+@@ERROR
            	delete from crm_Collection where FWorkCircleID=@FWorkCircleID  
            	set @Error=@Error+@@ERROR
            	delete from crm_EnclosurePath where FWorkCircleID=@FWorkCircleID  
            	set @Error=@Error+@@ERROR
            	delete from crm_ImagePath where FWorkCircleID=@FWorkCircleID  
            	set @Error=@Error+@@ERROR
            	delete from crm_Message where FWorkCircleID=@FWorkCircleID  
            	set @Error=@Error+@@ERROR
            end 
            if @Error!=0  
            	rollback transaction  
            else   
            	commit transaction DeleteOneWorkCircle ";

            SqlParameter[] param ={
                                new SqlParameter("@FWorkCircleID", FWorkCircleID),
                                new SqlParameter("@FUserID", FUserID)
                              };
            // Code is always "ok" here, and Result is whatever row count ExecuteNonQuery reports
            // for the batch.
            return JsonHelper.ToJson(new ApiResult() { Code = "ok", Result = sqlHelper.ExecuteNonQuery(sql, param, CommandType.Text) });
        }
        #endregion

        #region 外勤工作圈功能
        /// <summary>
        /// 外勤工作圈功能
        /// </summary>
        /// <param name="Cont">内容</param>
        /// <param name="UrlStr">地址拼接字符串（","分割）</param>
        /// <param name="FLongitude">经度</param>
        /// <param name="FLatitude">纬度度</param>
        /// <param name="Location">地址</param>
        /// <param name="FUserID">用户ID</param>
        /// <param name="FType">工作圈类型</param>
        /// <param name="FVisitType">拜访类型（客户（EAS机会点）//联系人（客户联系人）//线索（销售线索）</param>
        /// <param name="FvisitObject">拜访对象（不为空则代表拜访对象是客户ID或者线索ID）</param>
        /// <returns></returns>
        public string FieldPersonnel(string Cont, string UrlStr, string FLongitude, string FLatitude, string Location, string FUserID, string FType, string FVisitType, string FvisitObject, int OpenType = 0)
        {
            // Pairs each follow-up statement, keyed by an array holding a new Guid and the SQL
            // text, with its own parameters. ActionSaveData receives these together with the main
            // insert.
            Dictionary<object[], SqlParameter[]> parameters = new Dictionary<object[], SqlParameter[]>();
            // Inserts the post with like, forward and forwarded counters set to 0, a fixed source
            // label and the chosen visibility in FOpenType. SCOPE_IDENTITY then returns the new
            // post id.
            string sql = @"
insert into crm_WorkCircle(FUserID,FContent,FType,FVisitType,FvisitObject,FAddress,FLongitude,FLatitude,FDateTime,FLikeNum,FForwardNum,FIsForward,FFromPort,FOpenType) 
values(@FID,@Content,@FType,@FVisitType,@FvisitObject,@FAddress,@FLongitude,@FLatitude,@Time,0,0,0,'微信小程序',@FOpenType);
SELECT SCOPE_IDENTITY(); " + Environment.NewLine;

            // @FID carries the user id. FVisitType "客户" maps to 53 and any other value maps to 56.
            // FType is fixed at 3, and the timestamp is taken from the server clock.
            SqlParameter[] param = new SqlParameter[]{
                            new SqlParameter("@FID",FUserID),
                            new SqlParameter("@Content",Cont),
                            new SqlParameter("@Time",DateTime.Now),
                            new SqlParameter("@FLongitude",FLongitude),
                            new SqlParameter("@FLatitude",FLatitude),
                            new SqlParameter("@FAddress",Location),
                            new SqlParameter("@FOpenType",OpenType),
                            new SqlParameter("@FvisitObject",FvisitObject),
                            new SqlParameter("@FVisitType",FVisitType=="客户"?"53":"56"),
                            new SqlParameter("@FType",3)
                            };
            // An empty UrlStr or the literal text "null" means the post has no images.
            if (UrlStr.Length > 0 && UrlStr != "null")
            {
                string tmSql = "";
                List<SqlParameter> tList = new List<SqlParameter>();
                // Builds one SELECT row per URL. For example, "a.jpg,b.jpg" gives "select
                // {0},@Images0" then "union all select {0},@Images1", with two parameters. The {0}
                // slot stands where FWorkCircleID goes, and the text is passed on unformatted.
                string[] Itm = UrlStr.Split(',');
                for (int i = 0; i < Itm.Length; i++)
                {
                    if (tmSql == "")
                    {
                        tmSql = @"select {0}," + "@Images" + i + Environment.NewLine;
                    }
                    else
                    {
                        tmSql += @"union all select {0}," + "@Images" + i + Environment.NewLine;
                    }
                    tList.Add(new SqlParameter("@Images" + i, Itm[i]));
                }
                if (tmSql != "")
                {
                    string sqlImg = "insert into crm_ImagePath(FWorkCircleID,FUrl) " + tmSql;
                    parameters.Add(new object[] { Guid.NewGuid(), sqlImg }, tList.ToArray());
                }
            }
            try
            {
                // Code is "ok" when ActionSaveData's return converts to an int above 0, otherwise
                // "fail", and Result is "ok" either way. Exceptions from the save become
                // "showMessage" with the exception text.
                return JsonHelper.ToJson(new ApiResult() { Code = Convert.ToInt32(sqlHelper.ActionSaveData(sql, param, parameters)) > 0 ? "ok" : "fail", Result = "ok" });
            }
            catch (Exception ex)
            {
                return JsonHelper.ToJson(new ApiResult() { Code = "showMessage", Result = ex.Message });
            }

        }
        #endregion

        #region 微信小程序端客户列表查询
        /// <summary>
        /// 微信小程序端客戶列表查詢
        /// </summary>
        /// <param name="Page">页数</param>
        /// <param name="FUserID">登录ID</param>
        /// <param name="QueryType">查询类型</param>
        /// <param name="Search">查询内容</param>
        /// <param name="OrderByText">排序字段</param>
        /// <param name="Order">排序方式</param>
        /// <returns></returns>
        public string GetCustomerList(int Page, int FUserID, string QueryType, string Search, string OrderByText, string Order)
        {
            // Maps the tab name to a negative query code for GetListData. "全部" gives -1, "我负责的"
            // -2, "我参与的" -3 and "7天未跟进的" -4. Any other value leaves the code at 0.
            int queryCodes = 0;
            switch (QueryType)
            {
                case "全部":
                    queryCodes = -1;
                    break;
                case "我负责的":
                    queryCodes = -2;
                    break;
                case "我参与的":
                    queryCodes = -3;
                    break;
                case "7天未跟进的":
                    queryCodes = -4;
                    break;
                default:
                    QueryType = " 1=2 ";
                    break;
            }
            // Only "创建日期" sorts by FBillerDate; every other value sorts by FID. Order is passed
            // through unchanged.
            if (OrderByText == "创建日期")
            {
                OrderByText = "FBillerDate";
            }
            else
            {
                OrderByText = "FID";
            }
            // Fetches customer bills through EnumBillKey.CRM_Customer with a fixed page size of
            // 10, and Result carries what GetListData returns.
            return JsonHelper.ToJson(new ApiResult()
            {
                Code = "ok",
                Result = _public.GetListData((int)EnumBillKey.CRM_Customer, FUserID, Page, 10, queryCodes, Search, OrderByText, Order)
            });
        }

        #endregion

        #region 查询操作菜单权限（小程序公用）
        /// <summary>
        /// 查询操作菜单权限（小程序公用）
        /// </summary>
        /// <param name="ID">ID逗号相联</param>
        /// <param name="ActionUser">用户ID</param>
        /// <param name="QueryType">判断类型</param>
        /// <returns></returns>
        public DataSet QueryActionJurisdiction(string ID, int ActionUser, string QueryType)
        {
            // Builds a query only when TestIsInt(ID) returns true; otherwise the caller gets an
            // empty DataSet with no tables.
            if (TestIsInt(ID))
            {
                string strSql = "";
                int count = 0;
                // count is the number of comma-separated ids, so "3,7,9" gives 3 and a single id
                // gives 1. Each check compares matching rows against @Count, so every id must
                // pass. For example, owning 2 of 3 records gives 2>=3, which is false.
                if (ID.IndexOf(',') != -1)
                {
                    count = ID.Split(',').Length;
                }
                else
                {
                    count = 1;
                }
                // Each known type emits two one-row result sets with a Jurisdiction column holding
                // 'true' or 'false'. The first says whether the user is FToUser on every record.
                // The second checks team membership with FPower=1, or the manager-user table for
                // the pool types. An unknown type returns an empty DataSet.
                switch (QueryType)
                {
                    case "客户":
                        strSql = @"
if((select COUNT(1) from crm_Customer where FID in(" + ID + @") and FToUser=@ActionUser)>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) Jurisdiction from crm_CustomerTeam where FID in(" + ID + @") and FUserID=@ActionUser and FPower=1 )>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction   
" + Environment.NewLine;
                        break;
                    case "联系人":
                        strSql = @"
if((select COUNT(1) from crm_CustContact where FEntryID in(" + ID + @") and FToUser=@ActionUser)>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) Jurisdiction from crm_CustContactTeam where FID in(" + ID + @") and FUserID=@ActionUser and FPower=1 )>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction   
" + Environment.NewLine;
                        break;
                    case "销售线索":
                        strSql = @"
if((select COUNT(1) from crm_SaleLead where FID in(" + ID + @") and FToUser=@ActionUser)>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) Jurisdiction from crm_SaleLeadTeam where FID in(" + ID + @") and FUserID=@ActionUser and FPower=1 )>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
" + Environment.NewLine;
                        break;
                    case "客户公海池":
                        strSql = @"
if((select COUNT(1) from crm_CustomerSea where FID in(" + ID + @") and FToUser=@ActionUser)>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) from crm_CustomerSeaManageUser where FID in(" + ID + @") and FUserID=@ActionUser)>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
" + Environment.NewLine;
                        break;
                    case "销售线索池":
                        strSql = @"
if((select COUNT(1) from crm_SaleLeadSea where FID in(" + ID + @") and FToUser=@ActionUser)>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) from crm_SaleLeadSeaManageUser where FID in(" + ID + @") and FUserID=@ActionUser)>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
" + Environment.NewLine;
                        break;
                    // Checks the pools that the given customers point to through FToSeaID, rather
                    // than the customers themselves. The pool row count is still compared with the
                    // number of customer ids.
                    case "所属客户公海池":
                        strSql = @"
if((select COUNT(1) from crm_CustomerSea where FID in(select FToSeaID from crm_Customer where FID in(" + ID + @")) and FToUser=@ActionUser)>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) from crm_CustomerSeaManageUser where FID in(select FToSeaID from crm_Customer where FID in(" + ID + @")) and FUserID=@ActionUser)>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
" + Environment.NewLine;
                        break;
                    // Applies the same pool-level check as the customer variant, using the sale
                    // leads' FToSeaID to reach crm_SaleLeadSea and its manager users.
                    case "所属销售线索池":
                        strSql = @"
if((select COUNT(1) from crm_SaleLeadSea where FID in(select FToSeaID from crm_SaleLead where FID in(" + ID + @")) and FToUser=@ActionUser)>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction 

if((select COUNT(1) from crm_SaleLeadSeaManageUser where FID in(select FToSeaID from crm_SaleLead where FID in(" + ID + @")) and FUserID=@ActionUser)>=CONVERT(int,@Count))
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
" + Environment.NewLine;
                        break;
                    default:
                        return new DataSet();
                }
                // The third result set says whether ActionUser is the t_User whose FNumber is
                // 'administrator'. Callers read the tables in order: owner, team or manager, then
                // administrator.
                strSql += @"    
if((select COUNT(1) from t_User where FNumber='administrator' and FID=@ActionUser )>0)
	select 'true' Jurisdiction 
else 
	select 'false' Jurisdiction  
";
                SqlParameter[] parameters = {
                        new SqlParameter("@ActionUser", ActionUser),
                        new SqlParameter("@Count", count)
                };
                // Returns the raw DataSet rather than ApiResult JSON.
                return sqlHelper.GetDataSet(strSql, parameters, CommandType.Text);

            }
            else
            {
                return new DataSet();
            }
        }
        #endregion
    }
}
