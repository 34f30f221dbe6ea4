/*
 * Serves the CRM API's work-circle post detail and its follow and unfollow actions, and returns
 * each result as JSON text built from an ApiResult. Each method builds one parameterized T-SQL
 * batch and runs it through the sqlHelper instance, which wraps a single SqlConnection.
 * QueryOneWorkCircle sends six SELECT statements in one round trip and hands the whole DataSet to
 * AssembleAllWorkCircle, so the order of those statements fixes the order of the tables. The
 * follow methods run an explicit transaction that changes crm_Follow and then recounts the
 * crm_Fans counters from crm_Follow, so each counter matches the actual rows.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DorveLio.Help;
using DorveLio.Module;

namespace DorveLio.BLL
{
    public partial class BLL_CRMApiServer
    {
        /// <summary>
        /// Each instance of this class has its own helper, so every query made through one instance
        /// shares the same connection object.
        /// </summary>
        SqlServerHelper sqlHelper = new SqlServerHelper();

        BLL_CRMPublic _public = new BLL_CRMPublic();

       

        #region 工作圈动态查询

        /// <summary>
        /// 工作圈动态查询
        /// </summary>
        /// <param name="FWorkCircleID">主动态ID</param>
        public string QueryOneWorkCircle(int FWorkCircleID, int FUserID)
        {

            //查询主动态,转发动态\客户\线索
            string sql = @"
--获得转发动态id
declare @ForwardID int ;
select @ForwardID=ISNULL(FForwardID,0) from crm_WorkCircle where FID=@FWorkCircleID

select tt.*,tc.FName FCustomerName,tc.FNumber FCustomerNumber,ts.FName FSaleleadName,ts.FNumber FSaleleadNumber,t2.FName,t3.FHeadPortraitUrl,
t4.FName FForwardUserName,t4.FContent FForwardContent,t4.FAddress FForwardAddress,t4.FLongitude FForwardLongitude,t4.FLatitude FForwardLatitude,t4.FHeadPortraitUrl FForwardUserHeadPortraitUrl,
(select COUNT(1) from crm_Like where FWorkCircleID=tt.FID and FUserID=@FUserID) FIsLike,
(select count(1) from crm_Collection cc where FWorkCircleID=tt.FID and cc.FUserID=@FUserID) IsCollection,
(select count(1) from crm_WorkCircleComment t1 where t1.FWorkCircleID=tt.FID  and FReplyID is null ) FCommentNum,
(select count(1) from crm_WorkCircle cw where cw.FUserID=@FUserID and FID=tt.FID) IsDelete
from crm_WorkCircle tt 
left join t_User t2 on tt.FUserID=t2.FID 
left join crm_User t3 on tt.FUserID=t3.FID 
left join (select t1.FID,t1.FContent,t1.FAddress,t1.FLongitude,t1.FLatitude,t2.FName,t3.FHeadPortraitUrl from crm_WorkCircle t1 left join t_User t2 on t1.FUserID=t2.FID left join crm_User t3 on t1.FUserID =t3.FID) t4 on tt.FForwardID=t4.FID 
left join crm_Customer tc on tt.FvisitObject=tc.FID 
left join crm_SaleLead ts on tt.FvisitObject=ts.FID  
where tt.FID=@FWorkCircleID 
" + Environment.NewLine;
           //查询所有的评论no--FreplyID is null
           sql+= @"select t1.*,t2.FName,(select FHeadPortraitUrl from crm_User where FID=t1.FUserID) FHeadPortraitUrlOne,(select count(1) from crm_WorkCircleComment where 
(FUserID=@FUserID or FWorkCircleID in(select FID from crm_WorkCircle where FUserID=@FUserID)) and FID=t1.FID) CanDelete from crm_WorkCircleComment t1 left join t_User t2 on t1.FUserID=t2.FID 
where t1.FWorkCircleID=@FWorkCircleID and FReplyID is null 
";

          
            //查询企业文件
            sql += @"
select * from crm_EnclosurePath t1 where FWorkCircleID=@FWorkCircleID or FWorkCircleID=@ForwardID
";
            //查询图片
            sql += @"
select * from crm_ImagePath t1 where FWorkCircleID=@FWorkCircleID or FWorkCircleID=@ForwardID 
";
            //查询评论的回复no--FReplyID is not null
            sql += @"select t1.*,t2.FName,(select FName from t_User where FID =t1.FReplyUserID) FReplyUserName,(select FHeadPortraitUrl from crm_User where FID=t1.FUserID) FHeadPortraitUrlOne,
(select FHeadPortraitUrl from crm_User where FID=t1.FReplyUserID) FHeadPortraitUrlTwo,(select count(1) from crm_WorkCircleComment where (FUserID=@FUserID or FWorkCircleID in(select FID from crm_WorkCircle 
where FUserID=@FUserID)) and FID=t1.FID) CanDelete from crm_WorkCircleComment t1 left join t_User t2 on t1.FUserID=t2.FID where t1.FWorkCircleID=@FWorkCircleID and FReplyID is not null " + Environment.NewLine;
            // The likes query is the sixth and last result set, after the post, the top-level
            // comments, the files, the images and the replies. The @ForwardID variable declared in
            // the first statement stays in scope for the whole batch, so files and images of the
            // forwarded post are returned with the post's own. When the post forwards nothing,
            // ISNULL makes it 0.
            sql += @"select tl.*,(select FName from t_User where FID=tl.FUserID) FName,(select FHeadPortraitUrl from crm_User where FID=tl.FUserID) FHeadPortraitUrl 
from crm_Like tl where FWorkCircleID=@FWorkCircleID ";
            // @FUserID is the viewer. FIsLike, IsCollection, IsDelete and CanDelete are COUNT
            // results for that viewer, so callers read them as numbers where 0 means no.
            SqlParameter[] paras = new SqlParameter[]{
                 new SqlParameter("@FWorkCircleID",FWorkCircleID),
                    new SqlParameter("@FUserID",FUserID)
            };

            ApiResult result = new ApiResult();
            // GetDataSet names the result tables Table, Table1, Table2 and so on, in statement
            // order, so the assembler depends on the SELECT order above. No try block is used
            // here, so a SQL error reaches the caller as an exception.
            result.Result = AssembleAllWorkCircle(sqlHelper.GetDataSet(sql, paras, CommandType.Text));
            result.Code = "ok";
            return JsonHelper.ToJson(result);
        }
        #endregion

        #region 解除关注
        public string DeleteFollow(int FUserID, int FollowUserID)
        {
             // The follow row is deleted, and then both counters are recomputed with COUNT over
             // crm_Follow rather than decremented. For example, after user 5 stops following user
             // 9, user 5's FollowNum becomes the number of rows that still have FUserID 5. Both
             // branches end with select 1, so a batch that completes yields 1 even when no follow
             // existed, and unfollowing twice is a no-op.
             string sql=@"
begin transaction t_DeleteFollow 
--查询是否已关注该用户  
if ((select count(1) from crm_Follow where FUserID=@FUserID and FollowUserID=@FollowUserID)>0) "+
    Environment.NewLine+
@"begin
    delete from crm_Follow where FUserID=@FUserID and FollowUserID=@FollowUserID "+Environment.NewLine+
@"  /*删除关注表记录*/  
    update crm_Fans set FollowNum=(select COUNT(1) from crm_Follow where FUserID=@FUserID) where FUserID=@FUserID /*减少操作者关注的人数量一个*/  
    update crm_Fans set FansNum=(select COUNT(1) from crm_Follow where FollowUserID=@FollowUserID) where FUserID=@FollowUserID /*减少被操作者粉丝数量一个*/  
    select 1
end
else
    select 1
if @@ERROR!=0 
	rollback transaction 
else 
	commit transaction t_DeleteFollow ";
            // These names must match the @FUserID and @FollowUserID placeholders used throughout
            // the batch.
            SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@FollowUserID",FollowUserID)
            };
          
            try
            {
                // Reads the first cell of the first result table. A value above 0 gives the
                // success text, and anything else gives the failure text.
                return JsonHelper.ToJson(new ApiResult { Code = "ok", Result = Convert.ToInt32(sqlHelper.GetDataSet(sql, paras, System.Data.CommandType.Text).Tables[0].Rows[0][0]) > 0 ? "操作成功" : "操作失败" });
            }
            catch (Exception ex)
            {
                // Any exception, including a SQL error raised by the batch, becomes Code
                // "showMessage" with the exception text as Result, so the caller always receives
                // JSON.
                return  JsonHelper.ToJson(new ApiResult { Code = "showMessage", Result = ex.Message });
            }
                

        }
        #endregion

        #region 关注
        public string AddFollow(int FUserID,int FollowUserID)
        {
            // The insert happens only when the pair is absent, so following twice adds no second
            // row. crm_Fans rows are created lazily: if user 3 follows user 7 and neither has a
            // row, (3,0,1) and (7,1,0) are inserted; otherwise the counts are recomputed from
            // crm_Follow. Both branches end by selecting the pair count, which is 1 once the
            // follow exists.
            string sql = @"
begin transaction t_AddFollow   
--查询是否已关注该用户
if ((select count(1) from crm_Follow where FUserID=@FUserID and FollowUserID=@FollowUserID)<1)  
	begin  
        insert into crm_Follow(FUserID,FollowUserID) values(@FUserID,@FollowUserID) 
        --增加关注的人关注数量
        if((select COUNT(1) from crm_Fans where FUserID=@FUserID)>0)
            update crm_Fans set FollowNum=(select COUNT(1) from crm_Follow where FUserID=@FUserID) where FUserID=@FUserID
        else
            insert into crm_Fans(FUserID,FansNum,FollowNum) values(@FUserID,0,1)
        --增加被关注的人粉丝数量
        if((select COUNT(1) from crm_Fans where FUserID=@FollowUserID)>0)
            update crm_Fans set FansNum=(select COUNT(1) from crm_Follow where FollowUserID=@FollowUserID) where FUserID=@FollowUserID
        else
            insert into crm_Fans(FUserID,FansNum,FollowNum) values(@FollowUserID,1,0)
        select count(1) from crm_Follow where FUserID=@FUserID and FollowUserID=@FollowUserID   
    end  
else 
    select count(1) from crm_Follow where FUserID=@FUserID and FollowUserID=@FollowUserID   
if @@ERROR!=0  
	rollback transaction  
else   
	commit transaction t_AddFollow 
";
            // Both values are bound by name, so they are used in every statement of the batch.
            SqlParameter[] paras=new SqlParameter[]{
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@FollowUserID",FollowUserID)
            };
            try
            {
                // A count of 1 from the final select gives the success text, and 0 gives the
                // failure text.
                return JsonHelper.ToJson(new ApiResult { Code = "ok", Result = Convert.ToInt32(sqlHelper.GetDataSet(sql, paras, System.Data.CommandType.Text).Tables[0].Rows[0][0]) > 0 ? "操作成功" : "操作失败" });
            }
            catch (Exception ex)
            {
                // Errors are reported to the client as Code "showMessage" with the exception
                // message, not rethrown.
                return  JsonHelper.ToJson(new ApiResult { Code = "showMessage", Result = ex.Message });
            }
                
        }

        #endregion
    }
}
