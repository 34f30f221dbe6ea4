/*
 * Data-access methods for CRM users, profiles, likes, comments, follows and option lists. Each
 * method builds T-SQL text and usually an SqlParameter array, then passes them to the class's
 * sqlHelper. It returns a DataSet, a DataTable, an int or a string straight from that call.
 * Methods share no state besides sqlHelper and can be called in any order. Several methods send
 * many statements as one batch so that related rows, counters and messages change together, and
 * the follow methods wrap theirs in explicit transactions. String "Type" arguments pick the
 * statement, and an unknown value returns 0 or an empty DataSet without touching the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
namespace DorveLio.BLL
{
    public partial class BLL_CRMService
    {
        /// <summary>
        /// Looks up a user who is not banned, whose mobile phone, email, number or name equals
        /// FName, and whose stored FPwd equals FPwd. An empty result table means the login did not
        /// match. Because one FName is tested against four columns, the table can hold more than
        /// one row when the value equals different columns of different users.
        /// </summary>
        public DataSet UserLogin(string FName, string FPwd)
        {
            string strSql = @"select tt.* from t_User tt
            where tt.FBan=0 and (tt.FMobilePhone=@FName or tt.FEmail=@FName or tt.FNumber=@FName or tt.FName=@FName) and tt.FPwd=@FPwd";
            // An empty password is sent as DBNull. Under SQL Server's default ANSI_NULLS setting
            // FPwd=NULL is never true, so an empty password matches no user.
            SqlParameter[] param ={
                                    new SqlParameter("@FName",FName),
                                    new SqlParameter("@FPwd",(FPwd!=""?FPwd:(object)DBNull.Value))
                                };

            return sqlHelper.GetDataSet(strSql, param, CommandType.Text);
        }
        /// <summary>
        /// Runs two selects in one batch and returns true if either yields a row. The first checks
        /// whether the user holds the role with FID 1. The second checks whether any role linked to
        /// the user through t_RoleOrg and t_RoleUser has a t_RoleMenu entry with FBillID 103.
        /// </summary>
        public bool IsPowerCrm(int FUserID)
        {
            string strSql = "select 1 from t_RoleUser where FUserID=" + FUserID + " and FID=1" + @"
            select 1 from t_RoleMenu
            where FID in(select tt.FID from t_RoleOrg tt left join t_RoleUser t1 on tt.FID=t1.FID where t1.FUserID=" + FUserID + ") and FBillID=103";
            DataSet ds = sqlHelper.GetDataSet(strSql, null, CommandType.Text);
            // Tables[0] and Tables[1] follow the order of the two selects in the batch, so
            // reordering the SQL changes which check each index reads.
            if (ds.Tables[0].Rows.Count > 0)
                return true;
            else if (ds.Tables[1].Rows.Count > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Returns one row joining t_User with crm_User, t_Emp and t_Sex by user FID. Left joins
        /// keep the user row even when the profile, employee or sex row is missing, leaving those
        /// columns null.
        /// </summary>
        public DataSet GetUserInfo(int FUserID)
        {
            // For each crm_OrgStructure node the user belongs to through crm_OrgStructureEntry,
            // FDepartmentName adds a comma, the top-level node name (FParentID 0) for the same
            // FCreateOrgID, and the node name. For example, pieces ",XY" and ",XZ" concatenate to
            // ",XY,XZ", and stuff removes the first character to give "XY,XZ".
            string strSql = @"
            select 
            t2.FID,t1.FSex,t1.FHeadPortraitUrl,t1.FHometown,t1.FPosition,t1.FBirthday,
            t1.FEntryDate,t1.FPhone,t1.FMySelfInfo,t1.FExpertise,t1.FHobby,
            t5.FName FSexName,t2.FName FName,t2.FMobilePhone FMobilePhone,t2.FEmail FEmail,
            t2.FPwd FPwd,t3.FPhone,
            stuff((select ','+tog.FName+co.FName from crm_OrgStructure co left join crm_OrgStructure tog on co.FCreateOrgID=tog.FCreateOrgID and tog.FParentID=0 where exists(select FID from crm_OrgStructureEntry where FUserID=t2.FID and FID=co.FID) for xml path('')),1,1,'') FDepartmentName
            from t_User t2 
            left join crm_User t1 on t1.FID=t2.FID 
            left join t_Emp t3 on t2.FEmpID=t3.FID 
            left join t_Sex t5 on t1.FSex=t5.FID where t2.FID=@FID";
            SqlParameter[] param ={
                                    new SqlParameter("@FID",FUserID)
                                   
                                };
            return sqlHelper.GetDataSet(strSql, param, CommandType.Text);
        }
        /// <summary>
        /// Updates the crm_User profile row keyed by FID if it exists, or inserts it with the same
        /// values otherwise. This lets the call work for users who have never saved a profile.
        /// </summary>
        public int UpdateUserInfo(int FID, string FSex, string FHometown, string FPosition, DateTime FBirthday, DateTime FEntryDate, string FMySelfInfo, string FExpertise, string FPhone, string FHobby, string FName)
        {
            string strSql = @"
            if exists(select 1 from crm_User where FID=@FID)
            begin
                update crm_User set FSex=@FSex,FHometown=@FHometown,FPosition=@FPosition,FBirthday=@FBirthday,FPhone=@FPhone,
                FEntryDate=@FEntryDate,FMySelfInfo=@FMySelfInfo,FExpertise=@FExpertise,FHobby=@FHobby where FID=@FID  " + System.Environment.NewLine + @"  
            end
            else
            begin
                insert into crm_User(FID,FSex,FHometown,FPosition,FBirthday,FEntryDate,FPhone,FMySelfInfo,FExpertise,FHobby)values(@FID,@FSex,@FHometown,@FPosition,@FBirthday,@FEntryDate,@FPhone,@FMySelfInfo,@FExpertise,@FHobby)
            end";


            // FSex is stored as a number: the literal "女" or an empty string gives 0, and any
            // other text gives 1. Empty optional text fields become DBNull so the columns hold
            // NULL rather than empty strings, while both dates are always passed as given.
            SqlParameter[] param ={	new SqlParameter("@FSex",FSex=="女"||FSex==""?0:1),
									new SqlParameter("@FHometown",FHometown!=""?FHometown:(object)DBNull.Value),
									new SqlParameter("@FPosition",FPosition!=""?FPosition:(object)DBNull.Value),
									new SqlParameter("@FBirthday",FBirthday),
									new SqlParameter("@FEntryDate", FEntryDate),
									new SqlParameter("@FMySelfInfo", FMySelfInfo != "" ? FMySelfInfo : (object)DBNull.Value),
                                    new SqlParameter("@FExpertise", FExpertise != "" ? FExpertise : (object)DBNull.Value),
                                    new SqlParameter("@FPhone", FPhone != "" ? FPhone : (object)DBNull.Value),
                                    new SqlParameter("@FHobby", FHobby != "" ? FHobby : (object)DBNull.Value),
                                    new SqlParameter("@FID", FID)
							
                                   };
            // The returned int is whatever sqlHelper.ExecuteNonQuery reports for the whole if/else
            // batch.
            return sqlHelper.ExecuteNonQuery(strSql, param, CommandType.Text);

        }
        /// <summary>
        /// Changes the password only when both FID and the current stored password match, so a
        /// wrong OldPwd leaves every row untouched. An empty OldPwd becomes DBNull, which never
        /// equals a stored value under default null comparison, and an empty new pwd would be
        /// stored as NULL.
        /// </summary>
        public int UpdateUserPwd(int FID, string pwd, string OldPwd)
        {
            string strSql = @"update t_User set FPwd=@Pwd where FID=@ID and FPwd=@OldPwd  ";
            SqlParameter[] param ={
									new SqlParameter("@Pwd",pwd!=""?pwd:(object)DBNull.Value),
									new SqlParameter("@OldPwd",OldPwd!=""?OldPwd:(object)DBNull.Value),
									new SqlParameter("@ID",FID)
							
                                   };
            return sqlHelper.ExecuteNonQuery(strSql, param, CommandType.Text);
        }
        /// <summary>
        /// Reads every fvalue row of the t_SystemProfile item class identified by FBillID 2 and
        /// FKey 2. The scalar subquery uses =, so SQL Server raises an error if more than one
        /// t_ItemClass row has that pair.
        /// </summary>
        public DataTable EmailVerify()
        {
            string strSql = "select fvalue from t_SystemProfile where FItemClassID=(select FID from t_ItemClass where FBillID=2 and FKey=2)";
            return sqlHelper.ExecuteQuery(strSql, null, CommandType.Text);
        }
        /// <summary>
        /// Same lookup as EmailVerify but for FKey 3, ordered by FID so callers reading rows by
        /// position get them in a stable order.
        /// </summary>
        public DataTable MobileVerify()
        {
            string strSql = "select fvalue from t_SystemProfile where FItemClassID=(select FID from t_ItemClass where FBillID=2 and FKey=3) order by FID";
            return sqlHelper.ExecuteQuery(strSql, null, CommandType.Text);
        }

        /// <summary>
        /// Looks up a t_User FID by email when Type is "Email" or by mobile phone when Type is
        /// "Mobile", and returns the scalar result as a string. Only the argument matching Type is
        /// used. These Type values are capitalised, unlike the lowercase ones BindingInfo and
        /// ReleaseInfo expect.
        /// </summary>
        public string NumberOccupation(string FEmail, string FMobilePhone, string Type)
        {
            string strSql = "";
            SqlParameter[] param = new SqlParameter[1];
            if (Type == "Email")
            {
                strSql = "select FID from t_User where FEmail=@FEmail";
                param[0] = new SqlParameter("@FEmail", (FEmail != "" ? FEmail : (object)DBNull.Value));
            }
            else if (Type == "Mobile")
            {
                strSql = "select FID from t_User where FMobilePhone=@FMobilePhone";
                param[0] = new SqlParameter("@FMobilePhone", (FMobilePhone != "" ? FMobilePhone : (object)DBNull.Value));
            }
            // When several users share the value, the scalar comes from the first row SQL Server
            // returns, and the query specifies no order.
            return sqlHelper.ExecuteScalar(strSql, param).ToString();
        }
        public int BindingInfo(int FID, string Email, string Phone, string Type)
        {
            string strSql = string.Empty;
            if (Type == "phone")
                strSql = "update t_User set FMobilePhone=@Phone where FID=@FID  ";
            else if (Type == "email")
                strSql = "update t_User set FEmail=@Email where FID=@FID  ";
            else
                return 0;
            SqlParameter[] param ={	new SqlParameter("@Phone",(Phone!=""?Phone:(object)DBNull.Value)),
									new SqlParameter("@Email",(Email!=""?Email:(object)DBNull.Value)),
                                    new SqlParameter("@FID",FID)
							
                                   };
            return sqlHelper.ExecuteNonQuery(strSql, param, CommandType.Text);
        }
        /// <summary>
        /// Sets the mobile phone or email column to NULL for FID. It uses the same lowercase Type
        /// values as BindingInfo and the same 0 result for any other Type.
        /// </summary>
        public int ReleaseInfo(int FID, string Type)
        {
            string strSql = string.Empty;
            if (Type == "phone")
                strSql = "update t_User set FMobilePhone=null where FID=@FID  ";
            else if (Type == "email")
                strSql = "update t_User set FEmail=null where FID=@FID  ";
            else
                return 0;
            SqlParameter[] param ={	new SqlParameter("@FID",FID)
							
                                   };
            return sqlHelper.ExecuteNonQuery(strSql, param, CommandType.Text);
        }
        /// <summary>
        /// Updates only the avatar URL in crm_User if the row exists. Otherwise it creates a row
        /// holding just FID and the URL, leaving the other profile columns null until
        /// UpdateUserInfo fills them; an empty Url stores NULL.
        /// </summary>
        public int UpdateUserPicture(int FID, string Url)
        {
            string strSql = @"
if((select count(1) from crm_User where FID=@FID)>0)
    update crm_User set FHeadPortraitUrl=@Url where FID=@FID  
else
    insert into crm_user(FID,FHeadPortraitUrl) values(@FID,@Url)
";
            SqlParameter[] param ={	
                                    new SqlParameter("@Url",(Url!=""?Url:(object)DBNull.Value)),
                                    new SqlParameter("@FID",FID)
							
                                   };
            return sqlHelper.ExecuteNonQuery(strSql, param, CommandType.Text);
        }
        /// <summary>
        /// Toggles FUserID's like on a work-circle post and reports "DelOK", "AddOK" or "Fail". A
        /// first query counts the existing crm_Like row. A second batch then either deletes the
        /// like, decrements crm_WorkCircle.FLikeNum and deletes the user's like message, or inserts
        /// all three changes the other way.
        /// </summary>
        public string Fabulous(int FWorkCircleID, int FUserID)
        {
            string result = string.Empty;
            string strSql = "select count(1) from crm_Like where FWorkCircleID=@FWorkCircleID and FUserID=@FUserID";
            int Fabulous = 0;
            SqlParameter[] param ={	
                                    new SqlParameter("@FWorkCircleID",FWorkCircleID),
                                    new SqlParameter("@FUserID",FUserID)
							
                                   };
            // A count above zero means the post is already liked, so this call removes the like.
            // Fabulous records which branch ran (1 remove, 2 add) for building the result text.
            if (sqlHelper.ExecuteScalar(strSql, param) > 0)
            {
                strSql = @"delete from crm_Like where FWorkCircleID=@FWorkCircleID and FUserID=@FUserID" + System.Environment.NewLine + @"
                        update crm_WorkCircle set FLikeNum=FLikeNum-1 where FID=@FWorkCircleID " + System.Environment.NewLine;
                strSql += string.Format(@"delete from crm_Message where FUserID=@FUserID and FWorkCircleID=@FWorkCircleID and FMessageType='点赞'");
                Fabulous = 1;
            }
            else
            {
                strSql = @"insert into crm_Like(FWorkCircleID,FUserID) values(@FWorkCircleID,@FUserID)" + System.Environment.NewLine + @"
                        update crm_WorkCircle set FLikeNum=FLikeNum+1 where FID=@FWorkCircleID " + System.Environment.NewLine;
                // The message time is DateTime.Now formatted by string.Format with the current
                // culture and embedded as a quoted literal, so SQL Server must be able to parse
                // that culture's date text. FIsRead starts as '0'.
                strSql += string.Format(@"insert into crm_Message(FUserID,FWorkCircleID,FDateTime,FIsRead,FMessageType) values(@FUserID,@FWorkCircleID,'{0}','0','点赞') ", DateTime.Now);
                Fabulous = 2;
            }
            // New SqlParameter objects are built for the second command, because an SqlParameter
            // already held by one command's parameter collection cannot be added to another.
            param = new SqlParameter[]{
                                    new SqlParameter("@FWorkCircleID",FWorkCircleID),
                                    new SqlParameter("@FUserID",FUserID)
							
                                   };
            // The batch holds three statements, and success requires the helper's result to exceed
            // 1. A result of 0 or 1 is reported as "Fail" even though some statements may have
            // run.
            if (sqlHelper.ExecuteNonQuery(strSql, param, CommandType.Text) > 1)
            {
                if (Fabulous == 1)
                    result = "DelOK";
                else
                    result = "AddOK";
            }
            else
                result = "Fail";
            return result;
        }
        /// <summary>
        /// Inserts a comment on a work-circle post plus a crm_Message row of type "回复" in one
        /// batch. CommentType "回复" records FReplyID and FReplyUserID, CommentType "评论" stores NULL
        /// for both, and any other value returns 0 without a database call.
        /// </summary>
        public int Comment(int FWorkCircleID, int FUserID, string Content, int FReplyID, int FReplyUserID, string CommentType)
        {
            string strSql = "";
            // Only Content is sent as a parameter. The ids and DateTime.Now are written into the
            // text as quoted literals that SQL Server converts to the column types, so the date
            // text again depends on the current culture.
            if (CommentType == "回复")
                strSql = "insert into crm_WorkCircleComment(FWorkCircleID,FUserID,FContent,FDateTime,FReplyID,FReplyUserID) values('" + FWorkCircleID + "','" + FUserID + "',@Content,'" + DateTime.Now + "','" + FReplyID + "','" + FReplyUserID + "') " + System.Environment.NewLine;
            else if (CommentType == "评论")
                strSql = "insert into crm_WorkCircleComment(FWorkCircleID,FUserID,FContent,FDateTime,FReplyID,FReplyUserID) values('" + FWorkCircleID + "','" + FUserID + "',@Content,'" + DateTime.Now + "',null,null) " + System.Environment.NewLine;
            else
                return 0;
            strSql += string.Format(@"insert into crm_Message(FUserID,FWorkCircleID,FDateTime,FIsRead,FMessageType) values('{0}','{1}','{2}','0','回复') ", FUserID, FWorkCircleID, DateTime.Now);

            // A null Content is stored as an empty string rather than NULL.
            SqlParameter[] param ={	
                                    new SqlParameter("@Content",(object)Content ?? string.Empty)
                                   };
            return sqlHelper.ExecuteNonQuery(strSql, param, CommandType.Text);
        }
        /// <summary>
        /// Adds (Type "Add", stamped with DateTime.Now) or deletes (Type "Del") the crm_Collection
        /// row pairing the post with the user. Any other Type returns 0 without a database call.
        /// </summary>
        public int Collection(int FWorkCircleID, int FUserID, string Type)
        {
            string strSql = "";
            if (Type == "Add")
                strSql = "insert into crm_Collection(FWorkCircleID,FUserID,FDate) values('" + FWorkCircleID + "','" + FUserID + "','" + DateTime.Now + "')";
            else if (Type == "Del")
                strSql = "delete from crm_Collection where FWorkCircleID='" + FWorkCircleID + "' and FUserID='" + FUserID + "'";
            else
                return 0;
            return sqlHelper.ExecuteNonQuery(strSql, CommandType.Text);
        }
        /// <summary>
        /// Loads ThirdManID's profile as seen by FUserID. It returns contact fields, avatar, sex,
        /// departments, fan and follow counts from crm_Fans, the number of crm_WorkCircle posts,
        /// and IsFollow, which is non-zero when FUserID follows ThirdManID. The fan and follow
        /// counts are null when the user has no crm_Fans row.
        /// </summary>
        public DataSet QueryMyIndexInfo(int FUserID, int ThirdManID)
        {
            string strSql = @"
select t1.FMobilePhone,t1.FEmail,t1.FName,t3.FHeadPortraitUrl,t5.FName FSex,t2.FPhone,
stuff((select ','+tog.FName+co.FName from crm_OrgStructure co left join crm_OrgStructure tog on co.FCreateOrgID=tog.FCreateOrgID and tog.FParentID=0 where exists(select FID from crm_OrgStructureEntry where FUserID=t1.FID and FID=co.FID) for xml path('')),1,1,'') FDepartmentName,
t4.FansNum,t4.FollowNum,t1.FID FUserID, 
(select count(1) from crm_WorkCircle where FUserID=t1.FID) WorkCircleNum,
(select count(1) from crm_Follow where FUserID=@FUserID and FollowUserID=t1.FID) IsFollow  
from t_User t1 left join t_Emp t2 on t2.FID=t1.FEmpID 
left join crm_User t3 on t1.FID=t3.FID
left join crm_Fans t4 on t4.FUserID=t1.FID 
left join t_Sex t5 on t3.FSex=t5.FID 
where t1.FID=@ThirdManID
";
            SqlParameter[] param ={	
                                    new SqlParameter("@FUserID",FUserID),
                                    new SqlParameter("@ThirdManID",ThirdManID)
							
                                   };
            return sqlHelper.GetDataSet(strSql, param, CommandType.Text);
        }
        /// <summary>
        /// Deletes a comment together with every comment whose FReplyID points to it. This happens
        /// only when that comment belongs to FWorkCircleID and FUserID either wrote it or owns the
        /// post. Example: post 7 is owned by user 3, and comment 40 by user 5 has replies 41 and
        /// 42; user 3 or user 5 removes 40, 41 and 42, while user 9 removes nothing.
        /// </summary>
        public int DeleteComment(int FUserID, int FWorkCircleID, int FID)
        {
            string strSql = string.Format(@"delete from crm_WorkCircleComment where (FID='{0}' or FReplyID='{0}') and exists(select 1 from crm_WorkCircleComment where FID='{0}' and FWorkCircleID={2} and (FUserID='{1}' or '{1}'=(select FUserID from crm_WorkCircle where FID={2}))) " + System.Environment.NewLine, FID, FUserID, FWorkCircleID);

            // This second delete is not tied to the condition above, so it removes FUserID's "回复"
            // messages on the post whether or not a comment was deleted.
            strSql += string.Format(@"delete from crm_Message where FUserID={0} and FWorkCircleID={1} and FMessageType='回复' ", FUserID, FWorkCircleID);
            return sqlHelper.ExecuteNonQuery(strSql, CommandType.Text);
        }
        /// <summary>
        /// Returns one page of 20 followers (Type "Fans") or followed users (Type "Follow"), each
        /// with profile fields, departments and IsFollow. IsFollow shows whether QueryUserID
        /// follows the listed user, and any other Type returns an empty DataSet. Rows are numbered
        /// into #table by ROW_NUMBER over user id descending.
        /// </summary>
        public DataSet QueryFansOrFollow(int FUserID, int QueryUserID, string Type, int pageindex)
        {
            // pageindex arrives 1-based. Page 1 becomes 0 and selects num>0, rows 1 to 20; page 3
            // becomes 2 and selects num>40, rows 41 to 60.
            pageindex -= 1;
            string strSql = @"if object_id('tempdb..#table') is not null Begin" + System.Environment.NewLine + @"
                    drop table #table" + System.Environment.NewLine + @"
                    End" + System.Environment.NewLine;
            // For "Fans" the rows are crm_Follow entries whose FollowUserID is FUserID, and the
            // listed person is t1.FUserID. For "Follow" they are entries whose FUserID is FUserID,
            // and the listed person is t1.FollowUserID.
            if (Type == "Fans")
                strSql = @"
select t1.*,t2.FHeadPortraitUrl,t3.FName,t3.FMobilePhone,t2.FPosition,
stuff((select ','+tog.FName+co.FName from crm_OrgStructure co left join crm_OrgStructure tog on co.FCreateOrgID=tog.FCreateOrgID and tog.FParentID=0 where exists(select FID from crm_OrgStructureEntry where FUserID=t1.FUserID and FID=co.FID) for xml path('')),1,1,'') FDepartmentName,
t4.FName FSex,
(select COUNT(1) from crm_Follow where FUserID=@QueryUserID /*为当前登陆者id*/ and FollowUserID=t1.FUserID) IsFollow,
ROW_NUMBER()over(order by t1.FUserID desc) num into #table  
from crm_Follow t1 
left join crm_User t2 on t1.FUserID=t2.FID 
left join t_User t3 on t1.FUserID=t3.FID 
left join t_Sex t4 on t2.FSex=t4.FID 
where t1.FollowUserID=@FUserID  order by t1.FUserID desc  --查询粉丝" + System.Environment.NewLine;
            else if (Type == "Follow")
                strSql = @"
select t1.*,t2.FHeadPortraitUrl,t3.FName,t3.FMobilePhone,t2.FPosition,
stuff((select ','+tog.FName+co.FName from crm_OrgStructure co left join crm_OrgStructure tog on co.FCreateOrgID=tog.FCreateOrgID and tog.FParentID=0 where exists(select FID from crm_OrgStructureEntry where FUserID=t1.FUserID and FID=co.FID) for xml path('')),1,1,'') FDepartmentName,
t4.FName FSex,
(select COUNT(1) from crm_Follow where FUserID=@QueryUserID /*为当前登陆者id*/ and FollowUserID=t1.FollowUserID) IsFollow,
ROW_NUMBER()over(order by t1.FollowUserID desc) num into #table 
from crm_Follow t1 
left join crm_User t2 on t1.FollowUserID=t2.FID 
left join t_User t3 on t1.FollowUserID=t3.FID 
left join t_Sex t4 on t2.FSex=t4.FID 
where FUserID=@FUserID  order by t1.FollowUserID desc --查询关注" + System.Environment.NewLine;
            else
                return new DataSet();
            // The page is selected and #table dropped in the same batch, so the returned DataSet
            // holds just the page table.
            strSql = strSql + "select top 20 * from #table where num>20*" + pageindex + System.Environment.NewLine + @"
            drop table #table ";

            SqlParameter[] param ={	
                                    new SqlParameter("@FUserID",FUserID),
                                    new SqlParameter("@QueryUserID",QueryUserID)
							
                                   };
            return sqlHelper.GetDataSet(strSql, param, CommandType.Text);
        }
        public int DeleteFollow(int FUserID, int FollowUserID)
        {
            string strSql = @"
begin transaction t_DeleteFollow 
declare @IsFollowTableExistence int,@Error int=0; 
--查询是否已关注该用户
select @IsFollowTableExistence=count(1) from crm_Follow where FUserID=" + FUserID + " and FollowUserID=" + FollowUserID + @"  
if @IsFollowTableExistence>0  
begin
    delete from crm_Follow where FUserID='" + FUserID + "' and FollowUserID='" + FollowUserID + "' " + System.Environment.NewLine + @"  /*删除关注表记录*/  
    set @Error=@@ERROR
    update crm_Fans set FollowNum=(select COUNT(1) from crm_Follow where FUserID=" + FUserID + ") where FUserID=" + FUserID + @" /*减少操作者关注的人数量一个*/  
    set @Error=@Error+@@ERROR
    update crm_Fans set FansNum=(select COUNT(1) from crm_Follow where FollowUserID=" + FollowUserID + ") where FUserID=" + FollowUserID + @" /*减少被操作者粉丝数量一个*/  
    set @Error=@Error+@@ERROR
    select 1
end
else
    select 1
if @Error!=0 
	rollback transaction 
else 
	commit transaction t_DeleteFollow ";
            // Both branches select 1 before the transaction ends, so the first cell of the first
            // table is 1 whenever the batch completes, whether or not a follow existed.
            return Convert.ToInt32(sqlHelper.GetDataSet(strSql, null, CommandType.Text).Tables[0].Rows[0][0]);
        }
        public int AddFollow(int FUserID, int FollowUserID)
        {
            string strSql = @"
begin transaction t_AddFollow   
declare @Error int=0
--查询是否已关注该用户
if ((select count(1) from crm_Follow where FUserID=@FUserID and FollowUserID=@FollowUserID)<1)  
	begin  
        insert into crm_Follow(FUserID,FollowUserID) values(@FUserID,@FollowUserID) 
        set @Error=@@ERROR
        --增加关注的人关注数量
        if((select COUNT(1) from crm_Fans where FUserID=@FUserID)>0)
            update crm_Fans set FollowNum=(select COUNT(1) from crm_Follow where FUserID=@FUserID) where FUserID=@FUserID
        else
            insert into crm_Fans(FUserID,FansNum,FollowNum) values(@FUserID,0,1)
        set @Error=@Error+@@ERROR
        --增加被关注的人粉丝数量

        if((select COUNT(1) from crm_Fans where FUserID=@FollowUserID)>0)
            update crm_Fans set FansNum=(select COUNT(1) from crm_Follow where FollowUserID=@FollowUserID) where FUserID=@FollowUserID
        else
            insert into crm_Fans(FUserID,FansNum,FollowNum) values(@FollowUserID,1,0)
        set @Error=@Error+@@ERROR
        select count(1) from crm_Follow where FUserID=@FUserID and FollowUserID=@FollowUserID   
    end  
else 
    select count(1) from crm_Follow where FUserID=@FUserID and FollowUserID=@FollowUserID   
if @Error!=0  
	rollback transaction  
else   
	commit transaction t_AddFollow 
";

            SqlParameter[] param ={	
                                    new SqlParameter("@FUserID",FUserID),
                                    new SqlParameter("@FollowUserID",FollowUserID)
							
                                   };
            // The batch ends with a count select, but the method returns the helper's
            // ExecuteNonQuery result rather than that selected value.
            return sqlHelper.ExecuteNonQuery(strSql, param, CommandType.Text);
        }
        /// <summary>
        /// Lists every crm_User row with its id, avatar URL and the name from the t_User row with
        /// the same FID.
        /// </summary>
        public DataSet GetAtData()
        {
            string strSql = @"select t1.FID,t1.FHeadPortraitUrl,(select FName from t_User where FID=t1.FID) FName from crm_User t1 ";
            return sqlHelper.GetDataSet(strSql, null, CommandType.Text);
        }
        /// <summary>
        /// Builds option lists, and QueryType needs at least one element because QueryType[0] is
        /// read first. "useruser" and "userusersales" each return a single user table. Any other
        /// array yields one table per element followed by the sea lists.
        /// </summary>
        public DataSet Get_e_customer_SelectData(string[] QueryType)
        {
            string strSql = "";
            // distinct covers all selected columns, so a user listed under several org groups
            // appears once per group.
            if (QueryType[0] == "useruser")
            {
                strSql = @"
             select distinct 
                 t1.FID id,t1.FName [name] 		
            ,tos.FCreateOrgID FGroupID  
			,too.fname title 
            from t_User t1 
            left join crm_User t2 on t1.FID=t2.FID 
			left join crm_OrgStructureEntry tos on tos.FUserID=t1.FID 
			left join t_OrgGroup too on tos.FCreateOrgID=too.FID 
            order by t1.FID desc
            ";
                return sqlHelper.GetDataSet(strSql, null, CommandType.Text);

            }
            if (QueryType[0] == "userusersales")
            {
                // In this list id is the text FName + '-' + group name, the numeric FID moves to
                // id2, and name2 holds the bare user name. Under SQL Server's default null
                // concatenation, a user with no group gets null id and name.
                strSql = @"
             select distinct 
                 t1.FName+'-'+too.fname id,
                 t1.FID id2,t1.FName+'-'+too.fname [name]
				 ,t1.FName [name2] 			
            ,tos.FCreateOrgID FGroupID  
			,too.fname title 
            from t_User t1 
            left join crm_User t2 on t1.FID=t2.FID 
			left join crm_OrgStructureEntry tos on tos.FUserID=t1.FID 
			left join t_OrgGroup too on tos.FCreateOrgID=too.FID 
            left join crm_OrgStructure cost on cost.FID=tos.FID
		     order by t1.FID desc
            ";
                return sqlHelper.GetDataSet(strSql, null, CommandType.Text);
            }
            // Each element adds one select of t_SubMessage rows whose item class has FBillID 23
            // and FKey equal to that element, bound as @FKey0, @FKey1 and so on. For example, two
            // elements give tables 0 and 1, then crm_CustomerSea at index 2 with the
            // crm_SaleLeadSea selects after it. A null element becomes DBNull and matches no rows.
            List<SqlParameter> paramList = new List<SqlParameter>();
            for (int i = 0; i < QueryType.Length; i++)
            {
                strSql = strSql + @"
                select tt.FID id,tt.FName [name] from t_SubMessage tt
                inner join t_ItemClass t1 on tt.FItemClassID=t1.FID
                where t1.FBillID=23 and t1.FKey=@FKey" + i + @" 
                order by tt.FNumber 
                ";
                paramList.Add(new SqlParameter("@FKey" + i, (object)QueryType[i] ?? DBNull.Value));
            }
            strSql = strSql + @"select FID id,FName [name] from crm_CustomerSea order by FID " + System.Environment.NewLine;
            strSql += @"select FID id,FName [name] from crm_SaleLeadSea order by FID ";
            strSql += @"select FID id,FName [name] from crm_SaleLeadSea order by FID ";
            return sqlHelper.GetDataSet(strSql, paramList.ToArray(), CommandType.Text);
        }
        /// <summary>
        /// Returns the area tree three levels deep as three tables: roots with FParentID 0, their
        /// children, and their grandchildren. All three are shaped id/name/parentid and linked
        /// through FCodeID, so table 1 nests under table 0 and table 2 under table 1.
        /// </summary>
        public DataSet GetAreaData()
        {
            string strSql = @"
select FCodeID id,FName [name],FParentID parentid from t_Area where FParentID=0   
select FCodeID id,FName[name],FParentID parentid from t_Area where FParentID in(select FCodeID from t_Area where FParentID = 0) 
select FCodeID id,FName[name],FParentID parentid from t_Area where FParentID in(select FCodeID from t_Area where FParentID in(select FCodeID from t_Area where FParentID = 0)) 
";
            return sqlHelper.GetDataSet(strSql, null, CommandType.Text);
        }
    }
}
