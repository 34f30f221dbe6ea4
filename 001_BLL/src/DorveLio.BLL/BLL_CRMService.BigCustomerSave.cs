/*
 * Saves and reads CRM data for one big customer through the shared sqlHelper. bigCustomeroperate
 * inserts after-sales rows. struformsave1 switches on an operate string to add or rename structure
 * nodes and to insert people-permission rows. The Query methods each pick one SELECT by a mode
 * string and return its DataSet, or null for an unknown mode. The write paths report through a
 * returned string: "OK", a fixed message when a same-name check or an update fails, or "" for an
 * unknown operate. Structure rows are linked through panel and uuid.
 */
using System;
using DorveLio.Module;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using DorveLio.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace DorveLio.BLL
{
    public partial class BLL_CRMService
    {
        /// <summary>
        /// Inserts one crm_bigcustomer_AfterSales row per dictionary when operate is
        /// "uploadfileshwxjl"; any other operate returns "" and writes nothing. An empty list still
        /// returns "OK". Every key read below must be present in each dictionary, or the indexer
        /// throws KeyNotFoundException before that row is sent.
        /// </summary>
        public string bigCustomeroperate(int FUserID, string FBigCustomerID, List<Dictionary<string, string>> JsonData, string operate, string key)
        {
            if ("uploadfileshwxjl".Equals(operate))
            {
                foreach (Dictionary<string, string> item in JsonData)
                {
                    // Dictionary keys, parameter names and column names share the same spelling,
                    // including "differerntial", so renaming one of them means changing all three.
                    // FUserID is stamped as createuser on every row.
                    SqlParameter[] parameterss = 
                { 
                   new SqlParameter("@FCustomerID",FBigCustomerID),    
                   new SqlParameter("@model",item["model"]),   
                    new SqlParameter("@sn",item["sn"]),   
                     new SqlParameter("@reason",item["reason"]),   
                    new SqlParameter("@solution",item["solution"]),   
                    new SqlParameter("@quote",item["quote"]),   
                     new SqlParameter("@acwp",item["acwp"]),   
                    new SqlParameter("@differerntial",item["differerntial"]),   
                    new SqlParameter("@afterdate",item["afterdate"]),   
                    new SqlParameter("@afterpeople",item["afterpeople"]),   
                    new SqlParameter("@paymentmethod",item["paymentmethod"]),   
                    new SqlParameter("@rma_doa",item["rma_doa"]),   
                    new SqlParameter("@createuser",FUserID)  
                }; string sqlstr = @"INSERT INTO crm_bigcustomer_AfterSales
                               (FCustomerID,afterdate,afterpeople,model,sn,reason,solution
		           ,quote,acwp,differerntial,paymentmethod,rma_doa,createuser)
                                 VALUES 
                    (@FCustomerID,@afterdate,@afterpeople,@model,@sn,@reason,@solution
		           ,@quote,@acwp,@differerntial,@paymentmethod,@rma_doa,@createuser)";
                    // Each row is sent with its own ExecuteNonQuery call, so rows before one that
                    // throws have already been sent when the exception leaves the loop.
                    sqlHelper.ExecuteNonQuery(sqlstr, parameterss, CommandType.Text);
                }
                // "OK" is returned without looking at the affected-row counts.
                return "OK";
            }
            else
            {

                return "";
            }
        }
        /// <summary>
        /// Switches on operate: "add" and "addzjt" insert a structure node, "edit" and "editzjt"
        /// rename one, and "peopleandpower" inserts permission rows; anything else returns "".
        /// JsonData must be a JSON object. A key a branch reads but the object lacks yields null
        /// from the indexer, and ToString then throws NullReferenceException.
        /// </summary>
        public string struformsave1(int FUserID, string FBigCustomerID, string JsonData, string operate)
        {
            if ("add".Equals(operate))
            {
                // The cast throws InvalidCastException when JsonData is a JSON array or scalar
                // instead of an object.
                JObject formJson = (JObject)JsonConvert.DeserializeObject(JsonData);
                // A node name must be unique among live (status=0) rows of this customer that have
                // the same panel and type. topstrutype must parse as an integer, or
                // Convert.ToInt32 throws FormatException.
                SqlParameter[] parameterss = 
                { 
                   new SqlParameter("@FCustomerID",FBigCustomerID),    
                     new SqlParameter("@name",formJson["struname"].ToString()),
                    new SqlParameter("@topstruid", formJson["topstruid"].ToString()),
                   new SqlParameter("@topstrutype", Convert.ToInt32(formJson["topstrutype"].ToString()))   
                  
                }; string sqlst = "select count(1) from crm_bigcustomer_Structure  where status=0 and panel=@topstruid and type=@topstrutype and name=@name and FCustomerID=@FCustomerID";
                var sameNameCount = sqlHelper.ExecuteScalar(sqlst, parameterss);
                // Any live sibling with the same name stops the insert and returns the fixed
                // duplicate message.
                if (sameNameCount > 0)
                {
                    return "系统已维护相同的节点名称";
                }
                else
                {


                    // The new row gets topstruid as its panel and topstrulevels+1 as its levels,
                    // computed in SQL: topstrulevels 2 gives a node at level 3. name_s receives
                    // the same value as name.
                    SqlParameter[] parameters = 
                { 
                   new SqlParameter("@FCustomerID",FBigCustomerID),    
                     new SqlParameter("@name",formJson["struname"].ToString()),
                    new SqlParameter("@strudescribe", formJson["strudescribe"].ToString()),
                    new SqlParameter("@topstrulevels", Convert.ToInt32(formJson["topstrulevels"].ToString())),
                   new SqlParameter("@topstruid", formJson["topstruid"].ToString()),
                   new SqlParameter("@topstrutype", Convert.ToInt32(formJson["topstrutype"].ToString())),
                    new SqlParameter("@FUserID",FUserID) 
                }; string sqlstr = @" INSERT INTO crm_bigcustomer_Structure
                (FCustomerID,name,name_s,describe,levels,panel,type,createuser)
                 VALUES
                       (@FCustomerID,@name,@name,@strudescribe,@topstrulevels+1,@topstruid,@topstrutype,@FUserID)";

                    int rowsAffected = sqlHelper.ExecuteNonQuery(sqlstr, parameters, CommandType.Text);
                    // A count of zero means the INSERT wrote nothing, and that is reported with a
                    // fixed failure message instead of "OK".
                    if (rowsAffected <= 0)
                    {
                        return "操作失败";
                    }
                    else
                    {
                        return "OK";

                    }
                }

            }
            else if ("edit".Equals(operate))
            {
                // Here topstruid holds the uuid of the node being edited rather than a parent:
                // both the check and the UPDATE match on uuid.
                JObject formJson = (JObject)JsonConvert.DeserializeObject(JsonData);
                SqlParameter[] parameterss = 
                { 
                   new SqlParameter("@FCustomerID",FBigCustomerID),    
                     new SqlParameter("@name",formJson["struname"].ToString()),
                    new SqlParameter("@topstruid", formJson["topstruid"].ToString()),
                   new SqlParameter("@topstrutype", Convert.ToInt32(formJson["topstrutype"].ToString()))   
                  
                }; string sqlst = @"select count(1) from crm_bigcustomer_Structure  where status=0 
                  and panel in (select panel from crm_bigcustomer_Structure where uuid =@topstruid) 
                  and type=@topstrutype and name=@name and FCustomerID=@FCustomerID and uuid<>@topstruid";
                // Counts other live rows that share the edited node's panel and also match on
                // type, name and customer. uuid<>@topstruid leaves the node itself out, so saving
                // it under its current name is not treated as a duplicate.
                var sameNameCount = sqlHelper.ExecuteScalar(sqlst, parameterss);
                if (sameNameCount > 0)
                {
                    return "系统已维护相同的节点名称";
                }
                else
                {
                    // Only name, name_s, describe and the update stamp change. Panel, levels and
                    // type keep their values, so an edit never moves a node in the tree.
                    // updatetime comes from the database clock through getdate().
                    SqlParameter[] parameters = { 
                     new SqlParameter("@name",formJson["struname"].ToString()),
                    new SqlParameter("@strudescribe", formJson["strudescribe"].ToString()),                  
                   new SqlParameter("@topstruid", formJson["topstruid"].ToString()),            
                    new SqlParameter("@FUserID",FUserID) 
                }; string sqlstr = @" UPDATE crm_bigcustomer_Structure
                           SET name = @name
                            ,name_s = @name
                              ,describe = @strudescribe
                             ,updateuser=@FUserID
	                         ,updatetime=getdate() 
                         WHERE uuid= @topstruid";

                    int rowsAffected = sqlHelper.ExecuteNonQuery(sqlstr, parameters, CommandType.Text);
                    // An unknown uuid matches no row, giving 0 and the failure message.
                    if (rowsAffected <= 0)
                    {
                        return "操作失败";
                    }
                    else
                    {
                        return "OK";

                    }

                }
            }
            else if ("addzjt".Equals(operate))
            {
                // Adds a node whose name and name_s are both the struid value. The duplicate check
                // looks at type 1 rows under panel topstruid. The inserted row takes its type from
                // topstrutype and its levels from topstrulevels+1.
                JObject formJson = (JObject)JsonConvert.DeserializeObject(JsonData);
                SqlParameter[] parameterss = 
                { 
                   new SqlParameter("@FCustomerID",FBigCustomerID),    
                     new SqlParameter("@struid",formJson["struid"].ToString()),
                    new SqlParameter("@topstruid", formJson["topstruid"].ToString())
                }; string sqlst = "select count(1) from crm_bigcustomer_Structure  where status=0 and panel=@topstruid and type=1 and name=@struid and FCustomerID=@FCustomerID";
                var sameNameCount = sqlHelper.ExecuteScalar(sqlst, parameterss);
                if (sameNameCount > 0)
                {
                    return "系统已维护相同的节点名称";
                }
                else
                {
                    SqlParameter[] parameters = 
                { 
                   new SqlParameter("@FCustomerID",FBigCustomerID),    
                     new SqlParameter("@name",formJson["struid"].ToString()),
                    new SqlParameter("@name_s",formJson["struid"].ToString()),
                    new SqlParameter("@topstrulevels", Convert.ToInt32(formJson["topstrulevels"].ToString())),
                   new SqlParameter("@topstruid", formJson["topstruid"].ToString()),
                   new SqlParameter("@topstrutype", Convert.ToInt32(formJson["topstrutype"].ToString())),
                    new SqlParameter("@FUserID",FUserID) 
                }; string sqlstr = @" INSERT INTO crm_bigcustomer_Structure
                (FCustomerID,name,name_s,levels,panel,type,createuser)
                 VALUES
                       (@FCustomerID,@name,@name_s,@topstrulevels+1,@topstruid,@topstrutype,@FUserID)";

                    int rowsAffected = sqlHelper.ExecuteNonQuery(sqlstr, parameters, CommandType.Text);
                    if (rowsAffected <= 0)
                    {
                        return "操作失败";
                    }
                    else
                    {
                        return "OK";

                    }
                }

            }
            else if ("editzjt".Equals(operate))
            {
                // Renames the node whose uuid is topstruid to the struid value. The count covers
                // live rows that sit under the same panel as that node and match on type, name and
                // customer.
                JObject formJson = (JObject)JsonConvert.DeserializeObject(JsonData);
                SqlParameter[] parameterss = 
                { 
                   new SqlParameter("@FCustomerID",FBigCustomerID),    
                     new SqlParameter("@name",formJson["struid"].ToString()),
                    new SqlParameter("@topstruid", formJson["topstruid"].ToString()),
                   new SqlParameter("@topstrutype", Convert.ToInt32(formJson["topstrutype"].ToString()))   
                  
                }; string sqlst = @"select count(1) from crm_bigcustomer_Structure  where status=0 
                               and panel in (select panel from crm_bigcustomer_Structure where uuid =@topstruid) 
                               and type=@topstrutype and name=@name and FCustomerID=@FCustomerID";
                var sameNameCount = sqlHelper.ExecuteScalar(sqlst, parameterss);
                if (sameNameCount > 0)
                {
                    return "系统已维护相同的节点名称";
                }
                else
                {
                    // Only name and the update stamp change here; name_s and describe keep their
                    // values, unlike the "edit" branch.
                    SqlParameter[] parameters = { 
                     new SqlParameter("@name",formJson["struid"].ToString()),                  
                   new SqlParameter("@topstruid", formJson["topstruid"].ToString()),            
                    new SqlParameter("@FUserID",FUserID) 
                }; string sqlstr = @" UPDATE crm_bigcustomer_Structure
                                        SET name = @name
                                       
                                          ,updateuser=@FUserID
             	                         ,updatetime=getdate() 
                                      WHERE uuid= @topstruid";

                    int rowsAffected = sqlHelper.ExecuteNonQuery(sqlstr, parameters, CommandType.Text);
                    if (rowsAffected <= 0)
                    {
                        return "操作失败";
                    }
                    else
                    {
                        return "OK";

                    }




                }
            }
            else if ("peopleandpower".Equals(operate))
            {
                // Builds one multi-row INSERT from two comma-separated lists, all rows for the
                // same usercode and username. alertpower3 entries become rows with the first fixed
                // powers value, and selectpower3 entries become rows with the second. Double
                // quotes are stripped from each entry before it is stored as haverole.
                JObject formJson = (JObject)JsonConvert.DeserializeObject(JsonData);
                string[] alertpowerstr = formJson["alertpower3"].ToString().Split(',');
                string[] selectpowerstr = formJson["selectpower3"].ToString().Split(',');
                // Maps a key made of a new Guid and the SQL text to that statement's parameters.
                // This branch adds exactly one entry.
                Dictionary<Object[], SqlParameter[]> SqlList = new Dictionary<Object[], SqlParameter[]>();

                string mystr = "";
                List<SqlParameter> paraList = new List<SqlParameter>();

                // Index 0 of the split array is not read. For alertpower3 "a,b,c" the loop runs
                // for i=1 and i=2, adding rows for b and c with parameter suffixes 1 and 2. The
                // first row starts the SELECT list, and each later row is appended with UNION ALL.
                for (int i = 1; i < alertpowerstr.Length; i++)
                {
                    if (mystr == "")
                    {
                        mystr = @"select   @FCustomerID" + i.ToString() + @",@usercode" + i.ToString() + @",@username" + i.ToString() + @",@haverole" + i.ToString() + @",@powers" + i.ToString() + @",@createuser" + i.ToString() + @" " + Environment.NewLine;


                    }
                    else
                    {


                        mystr += @"union all  select   @FCustomerID" + i.ToString() + @",@usercode" + i.ToString() + @",@username" + i.ToString() + @",@haverole" + i.ToString() + @",@powers" + i.ToString() + @",@createuser" + i.ToString() + @" " + Environment.NewLine;

                    }
                    paraList.Add(new SqlParameter("@FCustomerID" + i.ToString(), FBigCustomerID));
                    paraList.Add(new SqlParameter("@usercode" + i.ToString(), formJson["usercode"].ToString()));
                    paraList.Add(new SqlParameter("@username" + i.ToString(), SqlNull(formJson["username"]) == DBNull.Value ? SqlNull(formJson["username"]) : SqlNull(formJson["username"])));
                    paraList.Add(new SqlParameter("@haverole" + i.ToString(), alertpowerstr[i].Replace("\"", "")));
                    paraList.Add(new SqlParameter("@powers" + i.ToString(), "修改"));
                    paraList.Add(new SqlParameter("@createuser" + i.ToString(), FUserID));

                }


                // Suffixes start at 101 so these parameter names differ from those built by the
                // first loop. selectpowerstr[i - 100] reads indexes 1 through Length-1. For
                // selectpower3 "x,y" only i=101 runs, adding a row for y.
                for (int i = 101; i < selectpowerstr.Length + 100; i++)
                {
                    if (mystr == "")
                    {
                        mystr = @"select  @FCustomerID" + i.ToString() + @",@usercode" + i.ToString() + @",@username" + i.ToString() + @",@haverole" + i.ToString() + @",@powers" + i.ToString() + @",@createuser" + i.ToString() + @" " + Environment.NewLine;


                    }
                    else
                    {


                        mystr += @"union all  select   @FCustomerID" + i.ToString() + @",@usercode" + i.ToString() + @",@username" + i.ToString() + @",@haverole" + i.ToString() + @",@powers" + i.ToString() + @",@createuser" + i.ToString() + @" " + Environment.NewLine;

                    }

                    paraList.Add(new SqlParameter("@FCustomerID" + i.ToString(), FBigCustomerID));
                    paraList.Add(new SqlParameter("@usercode" + i.ToString(), formJson["usercode"].ToString()));
                    paraList.Add(new SqlParameter("@username" + i.ToString(), SqlNull(formJson["username"]) == DBNull.Value ? SqlNull(formJson["username"]) : SqlNull(formJson["username"])));
                    paraList.Add(new SqlParameter("@haverole" + i.ToString(), selectpowerstr[i - 100].Replace("\"", "")));
                    paraList.Add(new SqlParameter("@powers" + i.ToString(), "查看"));
                    paraList.Add(new SqlParameter("@createuser" + i.ToString(), FUserID));

                }
                // mystr stays empty when each list has at most one entry, for example "" or a
                // single value. Nothing is then written and "" is returned.
                if (mystr != "")
                {

                    string sqlstr = @"INSERT INTO crm_bigcustomer_Strupeople  (FCustomerID,usercode,username,haverole,powers,createuser) " + mystr;


                    SqlList.Add(new Object[] { Guid.NewGuid(), sqlstr }, paraList.ToArray());


                    // The helper's returned string is passed back to the caller unchanged.
                    return sqlHelper.ExecuteSqlTranParas(SqlList);
                }
                else
                {
                    return "";

                }

            }
            else
            {
                return "";
            }


        }

        /// <summary>
        /// Returns every crm_BigCustomer_WOT_project row for the customer; the integer id is
        /// written into the SQL text, so no parameters are passed.
        /// </summary>
        public DataSet QueryWOTprojectId(int CustomerID)
        {
            string sqlstr = @"select * from crm_BigCustomer_WOT_project
            where FCustomerID=" + CustomerID;


            return sqlHelper.GetDataSet(sqlstr, null, CommandType.Text);
        }

        public DataSet QueryWOTDirector(int CustomerID)
        {
            // number is a row_number converted to text and follows the same StartTime descending
            // order as the rows. The latest start gets "1", the next "2", and so on.
            string sqlstr = @"select CONVERT(varchar(10), row_number() over(order by a.StartTime desc)) as number
,a.* from crm_BigCustomer_WOT_Director a
            where FCustomerID=" + CustomerID + @" order by a.StartTime desc";


            return sqlHelper.GetDataSet(sqlstr, null, CommandType.Text);
        }
        public DataSet Querychannelbrand(int CustomerID, string bytheway)
        {
            string sqlstr = "";
            SqlParameter[] para = { new SqlParameter("@FCustomerID", CustomerID) };
            if ("master".Equals(bytheway))
            {
                // The right join keeps every live brand row of the customer, even when there is no
                // live channel record; name is then null. distinct drops repeated rows produced by
                // several records that share a name.
                sqlstr = @" select distinct a.name,b.* from  crm_bigcustomer_channel_record a
                 right join crm_bigcustomer_channel_Brand b on a.FCustomerID=b.FCustomerID  and a.status=0
                 where b.status=0                
                 and b.FCustomerID=@FCustomerID
                 order by b.updatetime desc,b.createtime desc";

            }
            else if ("slave".Equals(bytheway))
            {
                // tops puts 'TOP' in front of brand_top, so brand_top 3 gives 'TOP3', and rows
                // come back in brand_top order. Record, brand and slave rows are joined only on
                // FCustomerID.
                sqlstr = @"select  distinct a.name,b.lastAnnual_sales,c.*,('TOP'+CONVERT(varchar(10),  c.brand_top)) tops from  crm_bigcustomer_channel_record a
                right join crm_bigcustomer_channel_Brand b on a.FCustomerID=b.FCustomerID  and a.status=0
                right join crm_bigcustomer_channel_Brand_slave c on c.FCustomerID=b.FCustomerID  and b.status=0
                where c.status=0   
                and c.FCustomerID=@FCustomerID
                order by c.brand_top";

            }
            else if ("peoplerecord".Equals(bytheway))
            {
                sqlstr = @"select * from crm_bigcustomer_channel_peoplerecord
            where status=0
             and FCustomerID=@FCustomerID
            order by groups,depart,updatetime";

            }
            else if ("strupeople".Equals(bytheway))
            {
                // Sorting by usercode first keeps each person's rows together, then by tab,
                // tab_area and powers.
                sqlstr = @"select * from crm_bigcustomer_Strupeople  where status=0 
                      and FCustomerID=@FCustomerID	      
                     order by usercode ,tab,tab_area,powers ";
            }
            else
            {
                return null;
            }

            return sqlHelper.GetDataSet(sqlstr, para, CommandType.Text);
        }



        public DataSet Querycluetable(int CustomerID, string bytheway, string key)
        {
            string sqlstr = "";
            SqlParameter[] para = { new SqlParameter("@FCustomerID", CustomerID) };
            if ("first".Equals(bytheway))
            {
                // num counts up from 1 in the same order as the ORDER BY, so the most recently
                // updated clue is 1.
                sqlstr = @"select ROW_NUMBER()over(order by updatetime desc,createtime desc) num,* from crm_bigcustomer_clue
                 where status=0                
                 and FCustomerID=@FCustomerID
                 order by updatetime desc,createtime desc";

            }
            else if ("conflicttable1".Equals(bytheway))
            {
                sqlstr = @"select * from crm_bigcustomer_channelConflict
            where status=0
             and FCustomerID=@FCustomerID
            order by createtime2 desc";

            }
            else if ("struother".Equals(bytheway))
            {
                // Lists live customers other than this one. It leaves out any customer whose id,
                // cast to text, appears as the name or panel of a type 1 structure row.
                sqlstr = @" select  * from crm_bigcustomer_info ak where    FCustomerID <> @FCustomerID and status=0
                 and cast(FCustomerID as varchar(10)) not in ( select name from  crm_bigcustomer_Structure where type =1
                    union  all     select panel name from  crm_bigcustomer_Structure where type =1  ) ";
            }
            else if ("strugird".Equals(bytheway))
            {
                // Same exclusion as "struother", but without the status=0 filter on
                // crm_bigcustomer_info, so customer rows of any status are returned.
                sqlstr = @" select  * from crm_bigcustomer_info ak where     FCustomerID <> @FCustomerID 
                 and cast(FCustomerID as varchar(10)) not in ( select name from  crm_bigcustomer_Structure where type =1
                    union  all     select panel name from  crm_bigcustomer_Structure where type =1  ) ";
            }
            else
            {
                return null;
            }

            return sqlHelper.GetDataSet(sqlstr, para, CommandType.Text);
        }

    }
}
