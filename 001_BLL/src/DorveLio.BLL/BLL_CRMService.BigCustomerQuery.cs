/*
 * Answers the read-only queries behind the large-customer CRM screens. Each method builds a T-SQL
 * batch and runs it through one shared SqlServerHelper, which returns a DataSet. QuerytableSelect
 * is a dispatcher: the bytheway string selects a branch, and most branches send two statements,
 * one page of rows and then a total count for the pager. An unrecognised bytheway returns null.
 * The other methods return channel contacts, the contact organisation table, and a customer
 * structure tree built from fixed nodes plus recursively collected rows. SqlNull maps null or
 * empty values to DBNull.Value and anything else to its string form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DorveLio.BLL
{
    public partial class BLL_CRMService
    {
        /// <summary>
        /// One helper instance is shared by every query method in this part of the class, and each
        /// call passes its own SQL text and parameters.
        /// </summary>
        private SqlServerHelper sqlHelper = new SqlServerHelper();//本地
        public DataSet QuerytableSelect(int CustomerID, string bytheway, string keyword, int page, int limit, int FUserID)
        {
            // Turns the 1-based page into a skip multiplier. With page=3 and limit=20, page
            // becomes 2, so the branches keep rows whose ROW_NUMBER is above 40 and take the top
            // 20, which gives rows 41 to 60.
            page--;//第一次从0开始
            string strSql = "";
            string usekeyword = keyword;
            // A null keyword and the literal text null or NULL are treated as an empty keyword, so
            // a '%'+@keyword+'%' filter matches every name.
            if (keyword == null || "null".Equals(keyword) || "NULL".Equals(keyword))
            {
                usekeyword = "";
            }
            // Default parameters for every branch except bigCusTable, which replaces them. Both
            // values are bound even when the chosen SQL uses only one or neither.
            SqlParameter[] parameters = {
				new SqlParameter("@FCustomerID", CustomerID),
				new SqlParameter("@keyword", usekeyword)
										};
            if ("struother".Equals(bytheway))
            {
                // Lists other active customers whose name contains the keyword, leaving out the
                // current customer and any customer whose ID, cast to varchar(10), is already the
                // name of an active type-1 structure row. This sets the paging pattern used below:
                // ROW_NUMBER numbers the filtered rows, the outer query keeps num greater than
                // page*limit and takes TOP limit, and a second statement counts the same filter
                // for the pager total.
                strSql = @" select top " + limit.ToString() + @" * from( select ROW_NUMBER()over(order by FCustomerID desc) num , ak.* from crm_bigcustomer_info ak where  ak.status=0
                 and  FCustomerID <> @FCustomerID
                 and name like '%'+@keyword+'%' " + @"
                 and cast(FCustomerID as varchar(10))not in ( select name from  crm_bigcustomer_Structure where type =1 and status=0) 
                 )  tt where tt.num>" + (page * limit).ToString() + @" order by FCustomerID desc ;select count (1) from crm_bigcustomer_info ak where  ak.status=0
                 and  FCustomerID <> @FCustomerID
                 and name like '%'+@keyword+'%' " + @"
                 and cast(FCustomerID as varchar(10))not in ( select name from  crm_bigcustomer_Structure where type =1 and status=0) 
                ";
            }
            else if ("strupeopleall".Equals(bytheway))
            {
                // Lists users who are not banned and who appear in a role through t_RoleUser
                // joined to t_RoleOrg, filtered by user name. Each user gets a status label taken
                // from FBan and an organisation name. That name comes from the top-level org unit
                // (FParentID=0) matching the employee's use-org. Rows are numbered by ban flag,
                // organisation and name, so enabled users come first.
                strSql = @" select top " + limit.ToString() + @" * from ( 
	            select 	ROW_NUMBER()over(order by k.fban,ll.fname,k.fname) num,k.fid fid,k.fname name,k.FEmail email 
	            ,case k.fban when 0 then '在职' else '账号禁用' end status,ll.fname oragn 
	            from T_user k 
		            left join (select b.fid uuid,b.FName,a.Fid,a.FNumber from t_Emp a 
					            inner join crm_OrgStructure b on a.FUseOrgID=b.FCreateOrgID and b.FParentID=0 
					            ) ll on k.FEmpID=ll.FID		
		            where k.fid  in (
							            select distinct FUserID from t_RoleOrg tt 
							            left join t_RoleUser t1 on tt.FID=t1.FID  
							            inner join T_user t2 on t2.fid=t1.FUserID 
							            where 1=1 
							            and t2.FBan=0 	
		            and FUserID is not null 
		            and k.fname like '%'+@keyword+'%' " + @"
		            ) 
	             ) bkb where bkb.num>" + (page * limit).ToString() + @" order by status,oragn,name  ;select count (1) from T_user k 
		            left join (select b.fid uuid,b.FName,a.Fid,a.FNumber from t_Emp a 
					            inner join crm_OrgStructure b on a.FUseOrgID=b.FCreateOrgID and b.FParentID=0 
					            ) ll on k.FEmpID=ll.FID		
		            where k.fid  in (
							            select distinct FUserID from t_RoleOrg tt 
							            left join t_RoleUser t1 on tt.FID=t1.FID  
							            inner join T_user t2 on t2.fid=t1.FUserID 
							            where 1=1 
							            and t2.FBan=0 	
		            and FUserID is not null 
		            and k.fname like '%'+@keyword+'%' " + @"
		            )  ";
            }
            else if ("followtable".Equals(bytheway))
            {
                // Returns every active follow-up row for the customer, newest update first. There
                // is no paging and no count statement, so the DataSet carries a single result set.
                strSql = @"select * from crm_bigcustomer_follow
                     where FCustomerID = @FCustomerID
                     and status=0
                     order by updatetime desc";
            }
            else if ("infotable1".Equals(bytheway))
            {
                // Pages the customer's active model rows, numbered by product and then newest
                // creation time.
                strSql = @"select top " + limit.ToString() + @" * from (select ROW_NUMBER()over(order by product,createtime desc) num,* from crm_bigcustomer_info_model
                     where FCustomerID = @FCustomerID
                     and status=0 ) aak where aak.num>" + (page * limit).ToString() + @" order by num;select count (1) from  crm_bigcustomer_info_model
                     where FCustomerID = @FCustomerID
                     and status=0 ";
            }
            else if ("querymodel".Equals(bytheway))
            {
                // Ignores page, limit and keyword. It returns the first 10 distinct goods names in
                // descending order, plus the count of all distinct names.
                strSql = @"select top 10 *  from  (select distinct fname from t_Goods) a  order by fname desc ;select count (1) from  (select distinct fname from t_Goods) a";
            }
            else if ("infodetailedtable1".Equals(bytheway))
            {
                // Here @keyword is a group uuid compared with = rather than LIKE, so an empty
                // keyword matches only rows with an empty group_uuid. username is the name of the
                // last updating user, or of the creator when updateuser is null.
                strSql = @"select top " + limit.ToString() + @" * from (select ROW_NUMBER()over(order by depart,jobname,createtime desc) num,*,(select top 1 bb.fname  from t_User bb where bb.fid= isnull(updateuser,createuser)) username from crm_bigcustomer_infodetail_contacts
                     where FCustomerID = @FCustomerID
                        and group_uuid=@keyword and status=0 ) aak where aak.num>" + (page * limit).ToString() + @" order by num;select count(1) from crm_bigcustomer_infodetail_contacts
                     where FCustomerID = @FCustomerID
                        and group_uuid=@keyword and status=0";
            }
            else if ("teamtable1".Equals(bytheway))
            {
                // Pages the customer's active team rows, numbered by group, department and newest
                // creation time.
                strSql = @"select top " + limit.ToString() + @" * from (select ROW_NUMBER()over(order by groups,depart,createtime desc) num,* from crm_bigcustomer_wot
                     where FCustomerID = @FCustomerID
                         and status=0 ) aak where aak.num>" + (page * limit).ToString() + @" order by num;select count (1) from  crm_bigcustomer_wot
                     where FCustomerID = @FCustomerID
                         and status=0 ";
            }
            else if ("protable1".Equals(bytheway))
            {
                // Pages the customer's active project rows, newest first.
                strSql = @"select top " + limit.ToString() + @" * from (select ROW_NUMBER()over(order by createtime desc) num,* from crm_bigcustomer_project
                     where FCustomerID = @FCustomerID
                         and status=0 ) aak where aak.num>" + (page * limit).ToString() + @" order by num;select count (1) from  crm_bigcustomer_project
                     where FCustomerID = @FCustomerID
                         and status=0 ";
            }
            else if ("infodetailedtable2".Equals(bytheway))
            {
                // Pages competitor rows for one group uuid, passed in keyword, numbered by brand,
                // model and newest creation time.
                strSql = @"select top " + limit.ToString() + @" * from (select ROW_NUMBER()over(order by brand,model,createtime desc) num,* from crm_bigcustomer_infodetail_competitive
                     where FCustomerID = @FCustomerID
                        and group_uuid=@keyword and status=0 ) aak where aak.num>" + (page * limit).ToString() + @" order by num;select count (1) from crm_bigcustomer_infodetail_competitive
                     where FCustomerID = @FCustomerID
                        and group_uuid=@keyword and status=0 ";
            }
            else if ("bigCusTable".Equals(bytheway))
            {
                // The batch is assembled as sql1 (temp-table setup, possibly empty) + a paged
                // select and count over the source sql2 + sql3 (temp-table cleanup). The temp
                // tables therefore exist before both statements read them and are dropped only
                // after both have run.
                string sql1 = "";
                string sql2 = "";
                string sql3 = "";
                // Counts the entries that link the user to the org structure unit with this
                // FNumber. Any count above zero widens the user's view to all customers.
                String Strusers = @" 	select count(1) flags from crm_OrgStructure a  inner join crm_OrgStructureEntry b on a.FNumber='W-8800-8802' and a.fid=b.fid where b.FUserID=@FUserID ";
                SqlParameter[] UserUser = {
				new SqlParameter("@FUserID", FUserID)			
										 };
                // Members of that unit and three fixed user IDs read from the whole customer
                // table. Every other user gets the ownership-scoped source built below.
                if (sqlHelper.ExecuteScalar(Strusers, UserUser) > 0 || FUserID == 2 || FUserID == 4465 || FUserID == 5509)
                {
                    sql2 = @"(select * from crm_bigcustomer_info) ";
                }
                else
                {
                    // The recursive CTE starts at the org units the user is directly assigned to
                    // (L=1) and walks down FParentID links to every descendant unit. L<>1 keeps
                    // only the descendants. The second temp table holds the users entered in those
                    // descendant units plus the caller's own ID, so the caller's own customers are
                    // always included.
                    sql1 = @";WITH T
                   AS(
                       select t1.*,1 L from crm_OrgStructure t1
                   inner join crm_OrgStructureEntry t2 on t1.FID=t2.FID 
                   where t2.FUserID =@FUserID
                   UNION ALL 
                   SELECT U.*,L+1 L
                       FROM crm_OrgStructure U INNER JOIN T ON U.FParentID=T.FID
                       )
                   select distinct *	into #orgstru from  T where T.L<>1  
                   select * into #orgstru2 from ( select distinct tos.FUserID from #orgstru cost inner join crm_OrgStructureEntry tos on cost.FID=tos.FID 
                   union all
                   select  @FUserID FUserID) aa ";
                    // A customer is visible when its manager is one of the collected users, or
                    // when the caller is listed as an active structure person (usercode) on that
                    // customer.
                    sql2 = @" (select * from crm_bigcustomer_info where manager in (select FUserID from  #orgstru2) or fcustomerid in (select  fcustomerid from crm_bigcustomer_Strupeople where status=0 and usercode=@FUserID) ) ";
                    sql3 = @"  drop table #orgstru; drop table #orgstru2";
                }
                //根据人ID查询详细数据
                string where2 = "";
                string where3 = "";
                string where4 = "";
                // Unless the filter JSON supplies a status, only rows with status 0 are listed.
                string where1 = "and a.status=0 ";

                // Only @FUserID is always bound. @status, @keyword and @likekey are added together
                // with their clauses, so every parameter the final SQL references is present.
                List<SqlParameter> parameters3 = new List<SqlParameter> {
				new SqlParameter("@FUserID", FUserID)			
										};
                if (usekeyword != "")
                {
                    // Here a non-empty keyword must be a JSON object with status, keyword and
                    // likekey keys, for example {"status":"","keyword":"abc","likekey":""}. Text
                    // that is not JSON makes Parse throw. A missing key makes the indexer return
                    // null, and the following ToString then throws.
                    JObject jsonobjer = JObject.Parse(usekeyword);//将字符串解析为json对象

                    // A non-empty status replaces the default status=0 filter instead of adding to
                    // it, so status "1" lists only rows with status 1.
                    if (!"".Equals(jsonobjer["status"].ToString()))
                    {
                        where1 = @" and a.status=@status ";
                        parameters3.Add(new SqlParameter("@status", jsonobjer["status"].ToString()));
                    }
                    if (!"".Equals(jsonobjer["keyword"].ToString()))
                    {
                        // keyword is matched as a substring of either the displayed uuid or the
                        // customer name.
                        where3 = @" and ( a.uuid_show like '%'+@keyword+'%' or a.name like '%'+@keyword+'%') ";
                        parameters3.Add(new SqlParameter("@keyword", jsonobjer["keyword"].ToString()));
                    }
                    if (!"".Equals(jsonobjer["likekey"].ToString()))
                    {
                        // likekey is matched as a substring of any one of five text columns:
                        // level, industry, state, manager name or organisation name.
                        where4 = @" and ( a.levels like '%'+@likekey+'%'"
                            + "  or a.industry like '%'+@likekey+'%'"
                            + "  or a.state like '%'+@likekey+'%'"
                           + "  or a.manager_name like '%'+@likekey+'%'"
                           + "  or a.organization_name like '%'+@likekey+'%' ) ";
                        parameters3.Add(new SqlParameter("@likekey", jsonobjer["likekey"].ToString()));
                    }
                }
                // The default parameter array is replaced, so @FCustomerID is not bound in this
                // branch; its SQL does not reference it.
                parameters = parameters3.ToArray();


                // select distinct a.* collapses identical rows before numbering. The count
                // statement applies the same distinct and filters, so the total matches the paged
                // set. Rows are numbered newest created first.
                strSql = sql1 + " select top " + limit.ToString() + " * from (select ROW_NUMBER()over(order by createtime desc) num,* from (select distinct a.* from " + sql2 + @" a 
                where 1=1 " + where1 + where2 + where3 + where4 + @") aab ) aak where aak.num>" + (page * limit).ToString() + @" order by num;select count(1) from (select distinct a.* from " + sql2 + @" a 
                where 1=1 " + where1 + where2 + where3 + where4 + @") aab ; " + sql3 + "";
            }
            else if ("strurolepeople".Equals(bytheway))
            {
                // Builds the permission list for one customer. Two synthetic rows, one for the
                // customer's manager name and one for the creator's user name, are unioned with
                // the active structure-person rows. Each person row takes its body, tab and area
                // titles from the grid entries at levels 0, 1 and 2 that match haverole. The tab
                // falls back to the title of the level-2 entry's panel. The count statement adds 2
                // to account for the two synthetic rows.
                strSql = @"select top " + limit.ToString() + @" * from (
     select ROW_NUMBER()over(order by  FCustomerID,username,body desc,tab desc,tab_area,powers) num,
     * from 
    (select '大客户卡片' body,null tab,null tab_area,'kkk' uuid,@FCustomerID FCustomerID
    ,(select top 1 manager_name from crm_bigcustomer_info where FCustomerID=@FCustomerID) username,'管理人' powers,
     (select top 1 createtime from crm_bigcustomer_info where FCustomerID=@FCustomerID)  updatetime
     union all
    select '大客户卡片' body,null tab,null tab_area,'ccc' uuid,@FCustomerID FCustomerID
    ,(select top 1 ccu.fname from crm_bigcustomer_info cck inner join t_User ccu on cck.createuser=ccu.fid where cck.FCustomerID=@FCustomerID) username,'创建人' powers,
     (select top 1 createtime from crm_bigcustomer_info where FCustomerID=@FCustomerID)  updatetime
     union all
      select b.title body,isnull(c.title,e.title) tab,d.title tab_area 
     ,a.uuid,a.FCustomerID,a.username,a.powers,a.updatetime
     from crm_bigcustomer_Strupeople a 
     left join crm_bigcustomer_StruGrid b on b.levels=0 and a.haverole=b.uuid
     left join crm_bigcustomer_StruGrid c on c.levels=1 and a.haverole=c.uuid
     left join crm_bigcustomer_StruGrid d on d.levels=2 and a.haverole=d.uuid
     left join crm_bigcustomer_StruGrid e on d.panel=e.uuid
     where a.FCustomerID=@FCustomerID  and a.status=0  )  akkk
     ) aak where aak.num>" + (page * limit).ToString() + @" order by num;select count(a.uuid)+2 from crm_bigcustomer_Strupeople a 
               left join crm_bigcustomer_StruGrid b on b.levels=0 and a.haverole=b.uuid
               left join crm_bigcustomer_StruGrid c on c.levels=1 and a.haverole=c.uuid
               left join crm_bigcustomer_StruGrid d on d.levels=2 and a.haverole=d.uuid
               left join crm_bigcustomer_StruGrid e on d.panel=e.uuid
               where a.FCustomerID=@FCustomerID  and a.status = 0;";
            }
            else if ("infodetailedtable3".Equals(bytheway))
            {
                // Pages product rows for one group uuid, passed in keyword, numbered by project,
                // brand and newest creation time.
                strSql = @"select top " + limit.ToString() + @" * from (select ROW_NUMBER()over(order by project,brand,createtime desc) num,* from crm_bigcustomer_infodetail_products
                     where FCustomerID = @FCustomerID
                        and group_uuid=@keyword and status=0 ) aak where aak.num>" + (page * limit).ToString() + @" order by num;select count (1) from crm_bigcustomer_infodetail_products
                     where FCustomerID = @FCustomerID
                        and group_uuid=@keyword and status=0 ";
            }
            else if ("detailedRadarstable1".Equals(bytheway))
            {
                // The template rows (group_uuid '0') define the radar dimensions. Each template
                // row is left-joined by name2 to the customer's active values for the group in
                // keyword. A missing value shows as 0 in context2, "0%" in context3, and 'no' in
                // uuid2. The count equals the number of template rows unless a name2 matches
                // several value rows.
                strSql = @"select top " + limit.ToString() + @" * from (select ROW_NUMBER()over(order by a.createtime) num,  isnull(b.context,0) context2,cast(isnull(b.context,0) as varchar(10))+'%' context3,isnull(b.uuid,'no') uuid2, a.* from (select* from crm_bigcustomer_infodetail_radars where group_uuid='0') a 
            left join (select* from crm_bigcustomer_infodetail_radars where group_uuid=@keyword and FCustomerID=@FCustomerID and  status=0) b on a.name2 =b.name2   ) aak where aak.num>" + (page * limit).ToString() + @" order by num;select count(1) from (select* from crm_bigcustomer_infodetail_radars where group_uuid='0') a 
            left join (select* from crm_bigcustomer_infodetail_radars where group_uuid=@keyword and FCustomerID=@FCustomerID and  status=0) b on a.name2 =b.name2  ";
            }
            else if ("detailedRadars".Equals(bytheway))
            {
                // The same template-and-value join, but unpaged and shaped for a radar chart: the
                // value, the dimension name and a fixed maximum of 100 per axis, newest template
                // rows first.
                strSql = @"select isnull(b.context,0) context2,a.name, 100 max from (select* from crm_bigcustomer_infodetail_radars where group_uuid='0') a 
            left join (select* from crm_bigcustomer_infodetail_radars where group_uuid=@keyword and FCustomerID=@FCustomerID and  status=0) b on a.name2 =b.name2   order by a.createtime desc;select count(1)   from (select* from crm_bigcustomer_infodetail_radars where group_uuid='0') a 
            left join (select* from crm_bigcustomer_infodetail_radars where group_uuid=@keyword and FCustomerID=@FCustomerID and  status=0) b on a.name2 =b.name2";
            }
            else if ("gwsyxfaetable".Equals(bytheway))
            {
                // Returns all active FAE visit rows for the customer, newest visit first. The
                // query is not paged, and it also returns a count.
                strSql = @"select * from crm_bigcustomer_FAEGW
                     where FCustomerID = @FCustomerID
                     and status=0
                     order by visitdate desc;select count (1) from crm_bigcustomer_FAEGW
                     where FCustomerID = @FCustomerID
                     and status=0 ";
            }
            else if ("xcfwgdjlfaetable".Equals(bytheway))
            {
                // Looks up the customer's name, then lists service requests from the customer
                // record whose FName equals that name exactly. When the customer is unknown, the
                // name variable is null and no request matches. Service type and status codes are
                // turned into text labels. The technician is joined from operation-log entries
                // with bill id 63 whose operation type contains the given text. distinct removes
                // repeats caused by the log and plan joins, but the count statement has no
                // distinct.
                strSql = @"declare @FCustomerName nvarchar(200)=(select name from crm_bigcustomer_info where FCustomerID=@FCustomerID)
                  select distinct 
                '' test,
				 t1.FSubmitDate,case t1.FServiceType when 0 then '未跨区服务' else '跨区服务' end FServiceType,
				 t22.FName technical,
				 t1.FContacts,t1.FTelPhonoe,		
				 t1.FProblemDes,
				 case t1.FServiceStatus when 1 then '提交' when 2 then 'ts确认' when 3 then '提交' when 4 then '派工服务中' when 5 then '转技术型销售' when 9 then '已结单' else '状态异常' end FServiceStatusText,t1.FServiceNo				
                from crm_WorkServiceReq t1
                left join crm_Customer t2 on t2.FID=t1.FReqCustID      
                 left join crm_WorkServicePlan t4 on t1.FID=t4.FWorkServiceID
				 left join crm_OperationLog bb on bb.fobjid=t1.fid and bb.fbillid=63 and bb.FOperType like '%技术负责人%'
                left join t_User t22 on bb.FOperUserID=t22.FID           
                where 1=1 
				 and t2.FName=@FCustomerName
                     order by FSubmitDate desc;select count (1)  from crm_WorkServiceReq t1
                left join crm_Customer t2 on t2.FID=t1.FReqCustID      
                 left join crm_WorkServicePlan t4 on t1.FID=t4.FWorkServiceID
				 left join crm_OperationLog bb on bb.fobjid=t1.fid and bb.fbillid=63 and bb.FOperType like '%技术负责人%'
                left join t_User t22 on bb.FOperUserID=t22.FID           
                where 1=1 
				 and t2.FName=@FCustomerName ";
            }
            else if ("shwxjltable".Equals(bytheway))
            {
                // Returns all active after-sales rows for the customer, newest first. The query is
                // not paged, and it also returns a count.
                strSql = @"select * from crm_bigcustomer_AfterSales
                     where FCustomerID = @FCustomerID
                     and status=0
                     order by afterdate desc;select count (1) from  crm_bigcustomer_AfterSales
                     where FCustomerID = @FCustomerID
                     and status=0 ";
            }
            else if ("ddjltable".Equals(bytheway))
            {
                // Order entries count as this customer's when the terminal-customer text is longer
                // than one character and either contains the customer name or is contained in it.
                // Only orders with FStatus 2 are included. Earlier years are summed into one row
                // per year with a fixed months label, and the current year is split into one row
                // per month. For each row, counts is the number of entry lines and sums is the
                // total quantity. The count statement returns the number of such summary rows.
                strSql = @"declare @FCustomerName nvarchar(200)=(select name from crm_bigcustomer_info where FCustomerID=@FCustomerID)
                select * from (
            select year(c.FDate) years,'全部' months,'' people, count(b.FGoodsID) counts, sum(b.FQty) sums from 
            t_SEOrderEntryOrderType a 
            inner join t_SEOrderEntry b on a.FID=b.fid and a.FEntryUUID=b.FUUID
            inner join t_SEOrder c on a.fid=c.fid and FStatus=2
            where
            a.FEntryTerminalCust is not null
            and len(a.FEntryTerminalCust)>1
            and (a.FEntryTerminalCust like '%'+@FCustomerName+'%'
            or @FCustomerName like '%'+a.FEntryTerminalCust+'%')
            and year(c.FDate)<>year(getdate())
            group by year(c.FDate)
            union all
            select year(c.FDate) years,convert(varchar,MONTH(c.FDate)) months,'' people, count(b.FGoodsID) counts, sum(b.FQty) sums from 
            t_SEOrderEntryOrderType a 
            inner join t_SEOrderEntry b on a.FID=b.fid and a.FEntryUUID=b.FUUID
            inner join t_SEOrder c on a.fid=c.fid and FStatus=2
            where
            a.FEntryTerminalCust is not null
            and len(a.FEntryTerminalCust)>1
            and (a.FEntryTerminalCust like '%'+@FCustomerName+'%'
            or @FCustomerName like '%'+a.FEntryTerminalCust+'%')
            and year(c.FDate)=year(getdate())
            group by year(c.FDate),MONTH(c.FDate)
            ) abc order by years,months;select count (1) from (
            select year(c.FDate) years,'全部' months,'' people, count(b.FGoodsID) counts, sum(b.FQty) sums from 
            t_SEOrderEntryOrderType a 
            inner join t_SEOrderEntry b on a.FID=b.fid and a.FEntryUUID=b.FUUID
            inner join t_SEOrder c on a.fid=c.fid and FStatus=2
            where
            a.FEntryTerminalCust is not null
            and len(a.FEntryTerminalCust)>1
            and (a.FEntryTerminalCust like '%'+@FCustomerName+'%'
            or @FCustomerName like '%'+a.FEntryTerminalCust+'%')
            and year(c.FDate)<>year(getdate())
            group by year(c.FDate)
            union all
            select year(c.FDate) years,convert(varchar,MONTH(c.FDate)) months,'' people, count(b.FGoodsID) counts, sum(b.FQty) sums from 
            t_SEOrderEntryOrderType a 
            inner join t_SEOrderEntry b on a.FID=b.fid and a.FEntryUUID=b.FUUID
            inner join t_SEOrder c on a.fid=c.fid and FStatus=2
            where
            a.FEntryTerminalCust is not null
            and len(a.FEntryTerminalCust)>1
            and (a.FEntryTerminalCust like '%'+@FCustomerName+'%'
            or @FCustomerName like '%'+a.FEntryTerminalCust+'%')
            and year(c.FDate)=year(getdate())
            group by year(c.FDate),MONTH(c.FDate)
            ) abc";
            }
            else if ("ksjltable".Equals(bytheway))
            {
                // Returns all active complaint rows for the customer, newest complaint date first.
                // The query is not paged, and it also returns a count.
                strSql = @"select * from crm_bigcustomer_complaintdetail
                     where FCustomerID = @FCustomerID
                     and status=0
                     order by complaintdate desc;select count (1) from  crm_bigcustomer_complaintdetail
                     where FCustomerID = @FCustomerID
                     and status=0 ";
            }
            else if ("ksxxhz".Equals(bytheway))
            {
                // Summarises complaints per title, least frequent first. Because the count
                // statement also groups by title, it returns one row per title holding that
                // title's count, not a single total.
                strSql = @"select title,count(title) num from  crm_bigcustomer_complaintdetail
                    where FCustomerID =  @FCustomerID   and status=0
                    group by title 
                    order by count(title);select count (1) from  crm_bigcustomer_complaintdetail
                    where FCustomerID =  @FCustomerID   and status=0
                    group by title ";
            }
            else
            {
                // Callers get null rather than an empty DataSet for an unrecognised bytheway.
                return null;
            }
            // Both the statement text and the parameter array depend on the branch taken above.
            return sqlHelper.GetDataSet(strSql, parameters, CommandType.Text);
        }

        public DataSet Querychannelpeople(int CustomerID)
        {
            // The integer ID is written directly into the SQL text, so no parameters are passed.
            // Rows are active channel contacts, newest first.
            string strSql = @"select  * from crm_bigcustomer_channel_people
            where FCustomerID=" + CustomerID.ToString() + " and status=0 order by createtime desc";
            return sqlHelper.GetDataSet(strSql, null, CommandType.Text);
        }

        public DataSet QueryCustOrg(string CustomerID)
        {
            // Returns every row of the contact organisation table, without filtering.
            string strSql = @"select * from crm_BigCustContactOrg";
            return sqlHelper.GetDataSet(strSql, null, CommandType.Text);
        }

        public DataSet QueryStructure2(int CustomerID)
        {
            string strSql = "";
            SqlParameter[] parameters = {
				new SqlParameter("@FCustomerID", CustomerID)			
										};
            // The recursive CTE seeds with type-1 rows whose panel is either the customer ID
            // itself or the uuid of the active structure row named by that ID. It then adds
            // children whose panel equals a parent's uuid or name. levels2 counts the depth, and
            // depth-1 rows are re-parented under the synthetic 'zjtjg' node. The result is unioned
            // with five fixed nodes (the customer root, three level-1 nodes and 'zjtjg') and the
            // type-0 rows. UNION ALL therefore needs crm_bigcustomer_Structure to have the same 13
            // columns in the same order. The 'zjtjg' level 111 is reported as 1, and levels pick
            // the className.
            strSql = @" ;WITH T
		    AS( 
			    SELECT 1 levels2,panel panel2,*  from crm_bigcustomer_Structure t1 
				where type =1 and panel in  ((select uuid from crm_bigcustomer_Structure where status=0 and  name='" + CustomerID.ToString() + @"'),'" + CustomerID.ToString() + @"') 
			    UNION ALL 
			    SELECT levels2+1,T.uuid panel2,U.* from crm_bigcustomer_Structure U 
				INNER JOIN T ON (U.panel=T.uuid or U.panel=T.name) and U.type =1
		    )
		    select uuid,@FCustomerID FCustomerID
			,(select top 1 ak.name from crm_bigcustomer_info ak where    cast(ak.FCustomerID as varchar(10))= T.name) name			
            ,describe,levels
			,case levels2 when 1 then 'zjtjg' else  panel2  end   panel
			,type,createuser,createtime,updateuser,updatetime,status,T.name name_s into #strutable from T 		

			select name,describe,case levels when 111 then 1 else levels end levels,
			case levels when 0 then 'middle-level' when 1 then 'product-dept'  when 2 then 'rd-dept' 
			 when 3 then 'pipeline1' else  'frontend1'  end  className
			,uuid id,type,panel,name_s from 
			(
			select '" + CustomerID.ToString() + @"' uuid,@FCustomerID FCustomerID
            ,(select top 1 ak2.name from crm_bigcustomer_info ak2 where   ak2.FCustomerID= @FCustomerID) name, 
			'编辑人员权限' describe,0 levels,'0' panel,0 type,'2' createuser,getdate() createtime,null updateuser,getdate() updatetime,0 status ,'" + CustomerID.ToString() + @"' name_s     
			union all
			select 'nbryjg' uuid,@FCustomerID FCustomerID,'内部人员架构' name, null describe,1 levels,'" + CustomerID.ToString() + @"' panel,0 type,'2' createuser,getdate() createtime,null updateuser,getdate() updatetime,0 status,'' name_s       
			union all
			select 'wbkh' uuid,@FCustomerID FCustomerID,'外部客户' name, null describe,1 levels,'" + CustomerID.ToString() + @"' panel,0 type,'2' createuser,getdate() createtime,null updateuser,getdate() updatetime,0 status,'' name_s      
			union all
			select 'wbgys' uuid,@FCustomerID FCustomerID,'外部供应商' name, null describe,1 levels,'" + CustomerID.ToString() + @"' panel,0 type,'2' createuser,getdate() createtime,null updateuser,getdate() updatetime,0 status,'' name_s      
			union all
			select 'zjtjg' uuid,@FCustomerID FCustomerID,'子集团架构' name, null describe,111 levels,'" + CustomerID.ToString() + @"' panel,1 type,'2' createuser,getdate() createtime,null updateuser,getdate() updatetime,0 status,'' name_s      
			union all
			select * from crm_bigcustomer_Structure where type=0
			union all
			select * from #strutable
			) ustr
			where FCustomerID = @FCustomerID
			and status=0
			order by levels ,createtime 

			drop table #strutable";
            // The batch creates and drops #strutable itself, so it has to run as a single command.
            return sqlHelper.GetDataSet(strSql, parameters, CommandType.Text);
        }
        /// <summary>
        /// Maps null, or any value whose ToString is empty, to DBNull.Value. Every other value is
        /// returned as its string form, for example 5 becomes "5" and "" becomes DBNull.Value.
        /// </summary>
        internal static Object SqlNull(Object sender)
        {
            // 判断sender是否等于null
            if (sender == null)
            {
                return DBNull.Value;
            }
            if (sender.ToString() == "")
            {
                return DBNull.Value;
            }
            return sender.ToString();
        }
    }
}
