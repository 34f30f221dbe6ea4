/*
 * Checks and records the claiming and assigning of CRM customers held in public pools ("seas"),
 * and reads big-customer data, by building text SQL batches and running them through sqlHelper.
 * ReceiveCustomer lets a user claim a comma-separated list of customer IDs. One batch returns four
 * result sets, which are checked in order (voided, already owned, pool membership, pool capacity),
 * and crm_Customer is updated only after all of them pass. Sea_DistributionCustomer assigns
 * customers to another user on behalf of an acting user. It calls Sea_IsBanAndPower for the void
 * and manager checks, then User_CustomerSea_IsOverMax for membership and capacity, then updates.
 * The remaining methods are reads returning DataSets; the write paths return Chinese status
 * strings, where "OK" means success.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DorveLio.Common;
namespace DorveLio.BLL
{
    /// <summary>
    /// CRM相关的业务逻辑
    /// </summary>
    public partial class BLL_CRMService
    {
        /// <summary>
        /// CustomerID is a comma-separated ID list spliced into every IN(...) clause below; the
        /// method returns "OK" or a message, worded for one item or for many according to idCnt.
        /// </summary>
        public string ReceiveCustomer(string CustomerID, int FUserID)
        {
            // When TestIsInt rejects the list, 数据异常 is returned before any database access.
            if (!TestIsInt(CustomerID)) return "数据异常";
            // Counts items by commas, e.g. "5,8,9" gives 3. A repeated ID such as "5,5" counts 2
            // while the membership query returns one row per matching customer, so such a list
            // fails the membership check.
            int idCnt = CustomerID.Split(',').Length;//获取ID数量
            //通过一次数据库连接来判断业务规则
            //1、 是否生效 ，已作废的数据不允许再领取
            //2、是否已有负责人
            //3、是否公海成员（无公海池id例外）
            //4、公海池保有量是否超设置
            //拼接语句过滤
            string sql=@"
                select 1 from crm_Customer where FBan=1 and FID in("+CustomerID+@") --判断作废
                select 1 from crm_Customer where isnull(FToUser,0) >0 and FID in("+CustomerID+@") --判断是否有负责人
                select 1 from crm_Customer where (FToSeaID in(select FID from crm_CustomerSeaLeaguerUser where FUserID="+FUserID.ToString()+@") or isnull(FToSeaID,0)=0) and (FID in("+CustomerID+@"))  --判断是否公海成员（无公海池id例外）
                select FName=STUFF((SELECT '、'+FName FROM
                (
	                select * from
	                (
		                --查询客户对应公海的最大保有量和即将增量

		                select FToSeaID,max(t2.FMax)FMax,max(t2.FName)FName,COUNT(1) as addQty 
		                from crm_Customer tt
		                left join crm_CustomerSea t2 on tt.FToSeaID=t2.FID
		                where  isnull(tt.FToSeaID,0)>0 and tt.FID in("+CustomerID+@")
		                and t2.FMax>0 --最大保有量需>0
		                group by FToSeaID
	                ) tt
	                inner join
	                (
		                select FToSeaID FSeaId ,COUNT(1) Qty 
		                from crm_Customer where FToUser="+FUserID.ToString()+@" and isnull(FToSeaID,0)>0
		                group by FToSeaID
	                ) t1 on tt.FToSeaID=t1.FSeaId and t1.Qty+tt.addQty>tt.FMax
                )xx FOR XML PATH('')), 1, 1, '')";
            // The batch yields four tables in order: voided customers, owned customers, customers
            // the user may claim, and one row with over-capacity pool names. For table 3, each
            // pool with FMax>0 gets addQty (requested customers in it) and Qty (customers the user
            // already owns in it), and is listed when Qty+addQty>FMax. E.g. FMax 10, owns 9,
            // requests 2: 11>10, so it is listed. Because of the inner join, a pool where the user
            // owns nothing is never listed. Names are joined with '、' and STUFF drops the leading
            // separator.
            DataSet ds = sqlHelper.GetDataSet(sql,null ,CommandType.Text);
            /*下面判断*/
            if (ds.Tables[0].Rows.Count > 0)
            {
                // Any voided customer blocks the whole request.
                if(idCnt==1) return "数据已作废，领取失败！";
                return "包含已作废数据，领取失败！";
            }
            // A customer with FToUser>0 already has an owner, and one such row rejects the whole
            // list.
            if (ds.Tables[1].Rows.Count > 0)
            {
                if (idCnt == 1) return "已有负责人，领取失败！";
                return "包含已有负责人数据，领取失败！";
            }
            // Table 2 has one row per requested customer whose pool has a membership row for this
            // user, or which has no pool. Fewer rows than idCnt means at least one customer lies
            // outside the user's pools or does not exist.
            if (ds.Tables[2].Rows.Count != idCnt)
            {
                if (idCnt == 1) return "你无当前公海池成员权限！";
                return "包含无权限的公海池数据，领取失败！";
            }
            // When no pool exceeds capacity, STUFF over an empty set gives NULL; DBNull.ToString()
            // is "", so the check passes.
            string OverMaxNames = ds.Tables[3].Rows[0][0].ToString();
            if (OverMaxNames != "")
            {
                if (idCnt == 1) return OverMaxNames + "，超出最大保有量，<br/>领取失败！";
                return "以下公海池超出最大保有量：<br/>" + OverMaxNames;
            }
            // Only reached after all four checks pass; sets the claimed flag and the owner for
            // every listed customer in one statement.
            string sql2 = @"update crm_Customer set FGetStatus=1,FToUser=" + FUserID.ToString()+ @" where FID in("+CustomerID+")";
            int i = sqlHelper.ExecuteNonQuery(sql2, CommandType.Text);
            // Zero affected rows is reported as a generic failure.
            if (i <= 0) return "操作失败";
            return "OK";
        }

        /// <summary>
        /// 获取结果集
        /// [0]  是否有作废
        /// [1]  操作人是否有权限 只支持管理员
        /// </summary>
        /// <param name="FTableName"></param>
        /// <param name="ManageTableName"></param>
        /// <param name="FUserID"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public string Sea_IsBanAndPower(string FTableName, string ManageTableName, int FUserID, string ID)
        {
            // When TestIsInt rejects the list, 数据异常 is returned before querying.
            if (!TestIsInt(ID)) return "数据异常";
            // The ID count is later compared with the number of manager rows found.
            int idCnt = ID.Split(',').Length;//获取ID数量
            // FTableName and ManageTableName are spliced in as table names. For crm_CustContact
            // the void check uses FEntryID instead of FID. The second query takes rows of the
            // manage table whose FID is in the list and whose FUserID is the acting user.
            string sql = @"
                select 1 from " + FTableName + " where FBan=1 and "
                +(FTableName== "crm_CustContact"?"FEntryID" :"FID")
                +@" in(" + ID+@") --判断作废
                select 1 from "
                + ManageTableName + " where FID in(" + ID + ") and FUserID=" + FUserID.ToString() + @" --判断是否为公海管理员";
            // Tables[0] holds voided rows and Tables[1] holds manager rows.
            DataSet ds = sqlHelper.GetDataSet(sql, null, CommandType.Text);
            /*下面判断*/
            if (ds.Tables[0].Rows.Count > 0)
            {
                // A voided row rejects the operation before permission is looked at.
                if (idCnt == 1) return "数据已作废，不允许进行业务操作！";
                return "包含已作废数据，操作失败！";
            }
            // Passes only when manager rows equal the ID count. E.g. 3 IDs with manager rows for 2
            // gives 包含无权限项.
            if (ds.Tables[1].Rows.Count == idCnt|| ds.Tables[1].Rows.Count == idCnt)
            {
                return "OK";
            }
            // Reached when fewer (or more) manager rows than IDs were found.
            if (idCnt == 1) return "无此数据的操作权限！";
            return "包含无权限项，操作失败！";
        }

        /// <summary>
        /// FUserID is the user receiving the customers, ActionUser performs the assignment and must
        /// pass the manager check, and FUserName is used only in messages.
        /// </summary>
        public string Sea_DistributionCustomer(string CustomerID ,int FUserID,string FUserName,int ActionUser)
        {
            // Void and manager checks run against crm_CustomerSeaManageUser. The TestIsInt gate
            // lives inside that call, so a malformed list comes back as 数据异常 and is returned
            // unchanged by the final line.
            string IsBanAndPower = Sea_IsBanAndPower("crm_Customer", "crm_CustomerSeaManageUser",
                ActionUser, CustomerID);
            if (IsBanAndPower == "OK") {
                // Membership and capacity are judged for the receiving user, not the acting one.
                DataSet ds = User_CustomerSea_IsOverMax(CustomerID , FUserID);
                /*下面判断*/
                int idCnt = CustomerID.Split(',').Length;//获取ID数量
                string NotInSea = ds.Tables[0].Rows[0][0].ToString();
                // A membership failure blocks only a single-customer assignment, returning the
                // pool names as they are. For several IDs, pools the receiver does not belong to
                // are not rejected and only capacity is checked.
                if (NotInSea != "" && idCnt == 1)//单条权限
                {
                    return NotInSea;
                }

                // Same capacity rule as ReceiveCustomer, counted against the receiver's existing
                // customers.
                string OverMaxNames = ds.Tables[1].Rows[0][0].ToString();
                if (OverMaxNames != "" )
                {
                    if (idCnt == 1) return "【"+ FUserName + "】"+OverMaxNames + "超出最大保有量！";
                    return "【" + FUserName + "】对应以下公海池超出最大保有量：<br/>" + OverMaxNames;
                }
                // Sets owner, assignment time and modifier. Unlike ReceiveCustomer it leaves
                // FGetStatus untouched and does not require the customer to be unowned.
                string sql2 = @"update crm_Customer set FGetTime=getdate(),FToUser=" + FUserID.ToString()
                    + @" ,FModifierDate=GETDATE(),FModifierID="+ ActionUser.ToString() + "  where FID in(" + CustomerID + ")";
                int i = sqlHelper.ExecuteNonQuery(sql2, CommandType.Text);
                if (i <= 0) return "操作失败";
                return "OK";
            }
            // Any result other than "OK" from the check, including 数据异常, is passed back as is.
            return IsBanAndPower;
        }

        public DataSet User_CustomerSea_IsOverMax(string CustomerID, int FUserID)
        {
            #region SQL解释

            //语句1 获取判断是否对应公海成员 

            //语句2 获取判断是否超出最大保有量设置
            #endregion SQL解释

            string sql = @"
            select FName=STUFF((SELECT '、'+FName FROM
            (
	            select t2.FName 
	            from crm_Customer tt
	            left join crm_CustomerSeaLeaguerUser t1 on tt.FToSeaID=t1.FID  and t1.FUserID=" + FUserID.ToString() + @"
	            left join crm_CustomerSea t2 on tt.FToSeaID=t2.FID
	            where  isnull(tt.FToSeaID,0)>0 and tt.FID in(" + CustomerID + @") and isnull(t1.FID,0)=0
            )ss
            FOR XML PATH('')), 1, 1, '') ";
            // Table 0 left-joins membership with the user filter inside the join condition, so
            // isnull(t1.FID,0)=0 keeps customers whose pool has no membership row for this user. A
            // pool name appears once per such customer, e.g. two customers in pool A give "A、A".
            // Table 1 repeats ReceiveCustomer's capacity query for FUserID.
            sql+= @"select FName=STUFF((SELECT '、'+FName FROM
            (
	            select * from
	            (
		            --查询客户对应公海的最大保有量和即将增量

		            select FToSeaID,max(t2.FMax)FMax,max(t2.FName)FName,COUNT(1) as addQty 
		            from crm_Customer tt
		            left join crm_CustomerSea t2 on tt.FToSeaID=t2.FID
		            where  isnull(tt.FToSeaID,0)>0 and tt.FID in(" + CustomerID + @")
		            and t2.FMax>0 --最大保有量需>0

		            group by FToSeaID
	            ) tt
	            inner join
	            (
		            select FToSeaID FSeaId ,COUNT(1) Qty 
		            from crm_Customer where FToUser=" + FUserID.ToString() + @" and isnull(FToSeaID,0)>0

		            group by FToSeaID
	            ) t1 on tt.FToSeaID=t1.FSeaId and t1.Qty+tt.addQty>tt.FMax
            )xx
            FOR XML PATH('')), 1, 1, '') ";

            // Each of the two tables has exactly one row, whose value is DBNull when nothing
            // matched.
            return sqlHelper.GetDataSet(sql,null, CommandType.Text);
        }

        /// <summary>
        /// Returns the org groups the user belongs to, plus a fixed 全公司 row with FID 0. UNION
        /// removes duplicates, and the FID sort places 0 ahead of any positive group ID.
        /// </summary>
        public DataSet QueryOpenType(int FUserID)
        {
            string sql = @"
select t1.FName,t1.FID from crm_OrgStructure t1 
inner join crm_OrgStructureEntry t2 on t1.FID=t2.FID 
where t2.FUserID=" + FUserID.ToString() + @" 
union select '全公司' FName,0 FID
order by FID
";
            // Columns are FName and FID.
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }


        /// <summary>
        /// Returns two tables. The first is the org structure as id/title/parentid rows. The second
        /// lists users with a default avatar path when crm_User has none, and with FGroupID as a
        /// comma-joined list of their org group IDs.
        /// </summary>
        public DataSet GetUserGroupTreeData(string DataType="")
        {
            string sql = @"
            select FID id,FName title,FParentID parentid from crm_OrgStructure

            select t1.FID,t1.FName,isnull(t2.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrl,t1.FMobilePhone,
            stuff((select ','+CONVERT(varchar(10),FID) from crm_OrgStructureEntry tos where tos.FUserID=t1.FID for xml path('')),1,1,'') FGroupID 
            from t_User t1 
            left join crm_User t2 on t1.FID=t2.FID
            order by t1.FID desc
            ";
            // Only "Emp" switches mode; any other value keeps the user query.
            if (DataType == "Emp")
            {
                // In Emp mode FID is the employee ID and the name comes from t_Emp. Users without
                // a matching employee are dropped by the inner join, while FGroupID is still
                // looked up by user ID.
                sql = @"
                select FID id,FName title,FParentID parentid from crm_OrgStructure

                select t1.FEmpID FID,t3.FName,isnull(t2.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrl,t1.FMobilePhone,
                stuff((select ','+CONVERT(varchar(10),FID) from crm_OrgStructureEntry tos where tos.FUserID=t1.FID for xml path('')),1,1,'') FGroupID 
                from t_User t1 
                left join crm_User t2 on t1.FID=t2.FID
			    inner join t_Emp t3 on t1.FEmpID=t3.FID
                order by t1.FEmpID desc
                ";
            }
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }

		/// <summary>
		/// Returns every crm_bigcustomer_info row for the customer, with no status filter.
		/// </summary>
		public DataSet QueryOneBigCustomer(int CustomerID)
        {
            string sql = @"select * from crm_bigcustomer_info 
            where FCustomerID=" + CustomerID.ToString() ;
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }
		
		
		/// <summary>
		/// Rows are ranked by FProportion descending and labelled "TOP1", "TOP2", and so on.
		/// updatetimes is the year of updatetime, and username is the t_User name matching
		/// updateuser.
		/// </summary>
		public DataSet QueryOneBigCustomer_rank(int CustomerID)
        {
            string sql = @"select 'TOP'+CONVERT(varchar(10), row_number() over(order by FProportion desc)) as id_show,*,datepart (yy,updatetime) as updatetimes, (select top 1 bb.fname  from t_User bb where bb.fid=updateuser) username from  crm_BigCustomerBasic_Rank 
            where FBigCustomerID=" + CustomerID.ToString() + " order by FProportion desc";
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }
		
		
		
		
		
		/// <summary>
		/// Returns at most one team-member row, joined with the customer's experience columns. The
		/// left join keeps the row when no experience exists.
		/// </summary>
		public DataSet QueryWOTTeamMembers(int CustomerID)
        {
            string sql = @"select top 1 a.*,b.MainSystem,b.TeamHonor,b.Appraise from crm_BigCustomer_WOT_TeamMembers a 
            left join crm_BigCustomer_WOT_Experience b on a.FCustomerID=b.FCustomerID
            where a.FCustomerID=" + CustomerID.ToString() ;
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }
		
		/// <summary>
		/// bytheway selects one query; key is mostly a uuid (a group key for checkroles, a name for
		/// countbigdata). A mode not listed leaves sql empty and parameters null.
		/// </summary>
		public DataSet Querychannelrecord(int CustomerID,string bytheway,string key,int FUserID)
        {

            // Stays empty unless a branch matches.
            string sql="";
            SqlParameter[] parameters = null;

            // Returns the active (status 0) channel record, with CONVERT style 23 giving
            // yyyy-mm-dd and style 20 giving yyyy-mm-dd hh:mi:ss.
            if("form1".Equals(bytheway))
            {
                sql = @"select top 1 FCustomerID,name,levels,telphone,turnover,Total_people,CONVERT (varchar,found_time,23) found_time,Annual_sales,plc,sensor,servo,vfd,driver,driver_sales,plc_sales,sensor_sales,servo_sales,vfd_sales,createuser, CONVERT (varchar,createtime,20) createtime
            ,updateuser, CONVERT (varchar,updatetime,20) updatetime,status from crm_bigcustomer_channel_record  where FCustomerID=@FCustomerID and status=0";
                parameters= new SqlParameter[] {
                               new SqlParameter("@FCustomerID",  CustomerID) };
            }
            else if("infotable1form".Equals(bytheway))
            {
                sql = @" select top 1 * from  crm_bigcustomer_info_model                 
                 where status=0                
                 and uuid=@uuid";
                  parameters= new SqlParameter[] {
                               new SqlParameter("@uuid",  key) };
            }else if("projecttable1form".Equals(bytheway))
            {
                sql = @" select top 1 * from  crm_bigcustomer_project                 
                 where status=0                
                 and uuid=@uuid";
                  parameters= new SqlParameter[] {
                               new SqlParameter("@uuid",  key) };
            }else if("infodetailedtable1Form".Equals(bytheway))
            {
                sql = @" select top 1 *,(select top 1 bb.fname  from t_User bb where bb.fid=updateuser) username from  crm_bigcustomer_infodetail_contacts                 
                 where status=0                
                 and uuid=@uuid";
                parameters= new SqlParameter[] {
                               new SqlParameter("@uuid",  key) };
            }else if( "checkroles".Equals(bytheway))
            {
                // Two tables: group names the user may edit, then group names the user may view.
                // Each takes grid rows for 'all', the key group, and rows whose panel is the key
                // group's uuid, then keeps those whose uuid is among the user's roles. Roles come
                // from a fixed role row tied to the customer's manager (edit) or createuser
                // (view), plus active crm_bigcustomer_Strupeople grants with the matching power.
                sql = @" select groups from (select uuid,groups from crm_bigcustomer_StruGrid where groups='all'
	                union all 
	                select uuid,groups from crm_bigcustomer_StruGrid where groups =@key
	                union all 
	                select uuid,groups from crm_bigcustomer_StruGrid where panel =( select top 1 uuid from crm_bigcustomer_StruGrid where groups =@key)) allb
	                where uuid in(
	                select haverole from (
	                select '62213FF6-9743-4DEF-B10A-CA8D7057B7F8' haverole 
	                ,(select top 1 manager from crm_bigcustomer_info where FCustomerID=@CustomerID) usercode,'修改' powers
	                union all
	                select haverole,usercode,powers from crm_bigcustomer_Strupeople a where a.FCustomerID=@CustomerID and a.usercode in (@FUserID) and a.status=0
	                ) aa where  usercode=@FUserID and powers='修改'
	                );
	
	                 select groups from (select uuid,groups from crm_bigcustomer_StruGrid where groups='all'
	                union all 
	                select uuid,groups from crm_bigcustomer_StruGrid where groups =@key
	                union all 
	                select uuid,groups from crm_bigcustomer_StruGrid where panel =( select top 1 uuid from crm_bigcustomer_StruGrid where groups =@key)) allb2
	                where uuid in(
	                select haverole from (
	                select '62213FF6-9743-4DEF-B10A-CA8D7057B7F8' haverole 
	                ,(select top 1 createuser from crm_bigcustomer_info where FCustomerID=@CustomerID) usercode,'查看' powers
	                union all
	                select haverole,usercode,powers from crm_bigcustomer_Strupeople a where a.FCustomerID=@CustomerID and a.usercode in (@FUserID) and a.status=0
	                ) aa2 where  usercode=@FUserID and powers='查看' )";
                // The same three parameters serve both statements.
                parameters= new SqlParameter[] {
                    new SqlParameter("@CustomerID",  CustomerID),
                               new SqlParameter("@key",  key),
                               new SqlParameter("@FUserID",  FUserID) };
            }else if( "checkBigselectroles".Equals(bytheway))
            {
                // The ON clause restricts entries to the org with that FNumber. The count is
                // positive when the user has an entry there, and for the three listed user IDs the
                // WHERE holds for every joined row.
                sql = @" 	select count(1) flags from crm_OrgStructure a 
	                left join crm_OrgStructureEntry b on a.FNumber='W-8800-8802' and a.fid=b.fid
	                where b.FUserID=@FUserID or @FUserID=2  or @FUserID=4465 or @FUserID=5509 
	                        ";
                parameters= new SqlParameter[] {
                               new SqlParameter("@FUserID",  FUserID) };
            }else if( "checkBigVersion".Equals(bytheway))
            {
                // Takes no parameters and returns the newest version row by createtime.
                sql = @" 	select top 1 * from crm_bigcustomer_version order by createtime desc"; 
            }else if("teamtable1Form".Equals(bytheway))
            {
                sql = @" select top 1 * from  crm_bigcustomer_wot                 
                 where status=0                
                 and uuid=@uuid";
                  parameters= new SqlParameter[] {
                               new SqlParameter("@uuid",  key) };
            }else if( "teamtable2Form".Equals(bytheway))
            {
                sql = @" 	select top 1 * from  crm_BigCustomer_WOT_Project                 
                 where status=0                
                 and uuid=@uuid";
                  parameters= new SqlParameter[] {
                               new SqlParameter("@uuid",  key) };
            }else if( "infodetailedtable2Form".Equals(bytheway))
            {
                sql = @" 	select top 1 * from  crm_bigcustomer_infodetail_competitive                 
                 where status=0                
                 and uuid=@uuid";
                  parameters= new SqlParameter[] {
                               new SqlParameter("@uuid",  key) };
            }else if( "infodetailedtable3Form".Equals(bytheway))
            {
                sql = @" 	select top 1 * from  crm_bigcustomer_infodetail_products                 
                 where status=0                
                 and uuid=@uuid";
                  parameters= new SqlParameter[] {
                               new SqlParameter("@uuid",  key) };
            }else if( "table1form1".Equals(bytheway))
            {
                // The right join keeps each active brand row even without an active channel
                // record, leaving name null.
                sql = @" select distinct a.name,b.* from  crm_bigcustomer_channel_record a
                 right join crm_bigcustomer_channel_Brand b on a.FCustomerID=b.FCustomerID  and a.status=0
                 where b.status=0                
                 and b.uuid=@uuid
                 order by b.updatetime desc,b.createtime desc"; 
                  parameters= new SqlParameter[] {
                               new SqlParameter("@uuid",  key) };
            }else if("table1form2".Equals(bytheway))
            {
                // Slave rows for the uuid are ordered by brand_top and labelled with tops, e.g.
                // brand_top 3 gives "TOP3".
                sql = @"select  distinct a.name,b.lastAnnual_sales,c.*,('TOP'+CONVERT(varchar(10),  c.brand_top)) tops from  crm_bigcustomer_channel_record a
                right join crm_bigcustomer_channel_Brand b on a.FCustomerID=b.FCustomerID  and a.status=0
                right join crm_bigcustomer_channel_Brand_slave c on c.FCustomerID=b.FCustomerID  and b.status=0
                where c.status=0   
                and c.uuid=@uuid
                order by c.brand_top"; 
                 parameters= new SqlParameter[] {
                               new SqlParameter("@uuid",  key) };
            }else if("gjjlbyid".Equals(bytheway))
            {
                // Unlike most modes there is no top 1, so all active follow rows with the uuid are
                // returned.
                sql = @"select  * from crm_bigcustomer_follow 
                where status=0   
                and uuid=@uuid ";
                 parameters= new SqlParameter[] {
                               new SqlParameter("@uuid",  key) };
            }else if("struonce".Equals(bytheway))
            {
                   // Type 0 structure rows must match both customer and uuid.
                   sql = @"select top 1 * from crm_bigcustomer_Structure where status=0 and type=0 
                     and  FCustomerID =@FCustomerID and uuid =@uuid";
                     parameters= new SqlParameter[] {
                               new SqlParameter("@FCustomerID",  CustomerID),
                               new SqlParameter("@uuid",  key) };
            }
            else if("infoform1".Equals(bytheway))
            {
                   // name is duplicated as name2 ahead of all columns.
                   sql = @"select top 1 a.name name2, a.* from crm_bigcustomer_info a 
                where status=0 
                      and  FCustomerID =@FCustomerID ";
                     parameters= new SqlParameter[] {
                               new SqlParameter("@FCustomerID",  CustomerID)};
            }
            else if("countbigdata".Equals(bytheway))
            {
                   // A null key is sent as DBNull; under standard NULL comparison name = NULL
                   // matches no row.
                   sql = @"select top 1 * from crm_bigcustomer_info where name =@name and status=0";
                     parameters= new SqlParameter[] {
                               new SqlParameter("@name",  (object)key ?? DBNull.Value) };
            }
            else if("detailedform1".Equals(bytheway))
            {
                    // The customer filter sits inside the subquery, so the right join still
                    // returns the structure row, with null detail columns when the customer has no
                    // details.
                    sql = @"select  b.name, a.*  from (select * from crm_bigcustomer_infodetail where status=0  and FCustomerID =@FCustomerID ) a 
                        right join crm_bigcustomer_Structure b on a.group_uuid=b.uuid where b.uuid=@uuid ";
                      parameters= new SqlParameter[] {
                               new SqlParameter("@FCustomerID",  CustomerID),
                               new SqlParameter("@uuid",  key) };
            }
            else if("teamform1".Equals(bytheway))
            {
                   // Returns all active experience rows for the customer.
                   sql = @"select *  from crm_BigCustomer_WOT_Experience where  status=0 and FCustomerID =@FCustomerID ";
                     parameters= new SqlParameter[] {
                               new SqlParameter("@FCustomerID",  CustomerID)};
            }
            else if("struonce2".Equals(bytheway))
            {
                   // Type 1 rows; names looks up the info Fname whose FCustomerID, cast to text,
                   // equals this row's name column.
                   sql = @"select top 1 (select top 1 Fname   from crm_bigcustomer_info ak where   cast(ak.FCustomerID as varchar(10))=name) names,* from crm_bigcustomer_Structure where status=0 and type=1 
                     and  FCustomerID =@FCustomerID and uuid =@uuid";
                     parameters= new SqlParameter[] {
                               new SqlParameter("@FCustomerID",  CustomerID),
                               new SqlParameter("@uuid",  key) };
            }else if("strugrid".Equals(bytheway))
            {
                // Returns the whole grid; spread is 'true' only for level 0.
                sql = @" select uuid id,groups,title,describe,levels,panel
                         ,case levels when 0 then 'true' else  'false'  end   spread 
                         from crm_bigcustomer_Strugrid";
            }

            // Runs whichever query the mode selected.
            return sqlHelper.GetDataSet(sql,parameters, CommandType.Text);
        }
    }
}
