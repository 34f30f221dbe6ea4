/*
 * Applies create, edit and status-change requests for big-customer CRM records by mapping an
 * operation code to a parameterised SQL statement run through sqlHelper. The caller supplies the
 * operation name, a JSON object whose properties become column values, the customer ID that owns
 * new or bulk-edited rows, a key that names one row or a row group, and the acting user ID, which
 * is written to createuser or updateuser. Most branches run one INSERT or UPDATE and turn the
 * affected-row count into "OK" or a fixed failure text. A few branches first run guard queries, or
 * follow with a cascade update. Removal is never a DELETE: rows get status 2, and status 0 is what
 * recovery restores and what the lookups here treat as live.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace DorveLio.BLL
{
    public partial class BLL_CRMService
    {
        /// <summary>
        /// Returns "OK" when the chosen statement changed at least one row and the fixed failure
        /// text when it changed none. Some branches return a guard message or exception text
        /// instead, and the result is an empty string when operate matches no branch. Only the
        /// projecttable1formadd branch catches exceptions, so elsewhere a JSON parse error, a
        /// missing required property or a database error reaches the caller. The role of key
        /// varies: it is a row uuid for most edits and deletes, the group_uuid for several detail
        /// inserts, and is ignored by the customer-keyed branches.
        /// </summary>
        public string channelformsave1(int FUserID, string FBigCustomerID, string JsonData, string operate, string key)
        {
            // The literal is the receiver of Equals, so a null operate fails every comparison and
            // reaches the final empty-string return instead of throwing. Matching is ordinal and
            // case-sensitive, so "Add" does not select this branch; each later branch is tested
            // only after all earlier ones failed.
            if ("add".Equals(operate))
            {

                // DeserializeObject yields a JObject for a JSON object text; a JSON array or
                // scalar makes the cast throw InvalidCastException. Every field below is read with
                // jch[...].ToString() and no null check, so any property absent from the JSON
                // makes the indexer return null and the ToString call throw NullReferenceException
                // before any SQL is sent.
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // The column list and the VALUES list must stay in the same order, because SQL
                // Server pairs them by position, not by name. found_time is passed as plain text
                // and converted implicitly to the column type, whereas the update branch wraps it
                // in CONVERT with style 20. Columns not listed here, such as uuid and status, take
                // the table's defaults or NULL.
                string sql = @"INSERT INTO crm_bigcustomer_channel_record
                               (
                              FCustomerID                               ,name                               ,levels                               ,telphone                               ,turnover
                               ,Total_people                               ,found_time                               ,Annual_sales                               ,plc                               ,sensor
                               ,servo
                               ,vfd
                               ,driver
                               ,driver_sales
                               ,plc_sales
                               ,sensor_sales
                               ,servo_sales
                               ,vfd_sales
                               ,createuser

                               )
                         VALUES(
                    @FCustomerID                    ,@name                    ,@levels                    ,@telphone  ,@turnover   ,@Total_people
                     ,@found_time   ,@Annual_sales   ,@plc   ,@sensor   ,@servo   ,@vfd   ,@driver   ,@driver_sales   ,@plc_sales   ,@sensor_sales
                 ,@servo_sales   ,@vfd_sales   ,@createuser   )";
                // Each JSON value is sent as a string, so numeric columns such as the sales
                // figures depend on SQL Server converting the text, and a non-numeric string makes
                // the statement fail. The JSON key for each column is the column name prefixed
                // with channel_. FCustomerID comes from the method argument, so the payload has no
                // say over which customer owns the record.
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@name", jch["channel_name"].ToString()),
                new System.Data.SqlClient.SqlParameter("@levels", jch["channel_levels"].ToString()),
                new System.Data.SqlClient.SqlParameter("@telphone", jch["channel_telphone"].ToString()),
                new System.Data.SqlClient.SqlParameter("@turnover", jch["channel_turnover"].ToString()),
                new System.Data.SqlClient.SqlParameter("@Total_people", jch["channel_Total_people"].ToString()),
                new System.Data.SqlClient.SqlParameter("@found_time", jch["channel_found_time"].ToString()),
                new System.Data.SqlClient.SqlParameter("@Annual_sales", jch["channel_Annual_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@plc", jch["channel_plc"].ToString()),
                new System.Data.SqlClient.SqlParameter("@sensor", jch["channel_sensor"].ToString()),
                new System.Data.SqlClient.SqlParameter("@servo", jch["channel_servo"].ToString()),
                new System.Data.SqlClient.SqlParameter("@vfd", jch["channel_vfd"].ToString()),
                new System.Data.SqlClient.SqlParameter("@driver", jch["channel_driver"].ToString()),
                new System.Data.SqlClient.SqlParameter("@driver_sales", jch["channel_driver_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@plc_sales", jch["channel_plc_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@sensor_sales", jch["channel_sensor_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@servo_sales", jch["channel_servo_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@vfd_sales", jch["channel_vfd_sales"].ToString()),
                 new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                // The helper's return is treated as an affected-row count. A single-row INSERT
                // reports 1 when it succeeds, so the else branch is reached only if the statement
                // ran but stored nothing; an SQL error throws instead and skips both returns.
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    // This failure text is the same string in every branch, so a caller can tell
                    // success only by comparing the result with "OK", or, for infobigdatainsert,
                    // by checking that the result starts with "OK".
                    return "操作失败";
                }

            }
            else if ("update".Equals(operate))
            {
                // The update reads the same channel_-prefixed keys as the add branch and has the
                // same rule: every property is required, and a missing one throws
                // NullReferenceException.
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // The WHERE clause selects by FCustomerID, not by uuid or status, so every channel
                // record of that customer receives the same values, including rows already flagged
                // with status 2. found_time goes through CONVERT(date, ..., 20), so text in the
                // yyyy-mm-dd form, optionally followed by hh:mi:ss, becomes a date and any time
                // part is dropped.
                string sql = @"UPDATE crm_bigcustomer_channel_record 
                        set   name=@name
                        ,levels=@levels
                        ,telphone=@telphone
                        ,turnover=@turnover
                        ,Total_people=@Total_people
                        ,found_time=CONVERT(date, @found_time,20)
                        ,Annual_sales=@Annual_sales
                        ,plc=@plc
                        ,sensor=@sensor
                        ,servo=@servo
                        ,vfd=@vfd
                        ,driver=@driver
                        ,driver_sales=@driver_sales
                        ,plc_sales=@plc_sales
                        ,sensor_sales=@sensor_sales
                        ,servo_sales=@servo_sales
                        ,vfd_sales=@vfd_sales
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  FCustomerID = @FBigCustomerID ";
                // SqlClient binds text-command parameters by name, so the order of this array need
                // not match the SET list. @FBigCustomerID here is the argument, not a JSON value,
                // and getdate() supplies updatetime on the server, so the client clock plays no
                // part.
                System.Data.SqlClient.SqlParameter[] para ={                   
                new System.Data.SqlClient.SqlParameter("@name", jch["channel_name"].ToString()),
                new System.Data.SqlClient.SqlParameter("@levels", jch["channel_levels"].ToString()),
                new System.Data.SqlClient.SqlParameter("@telphone", jch["channel_telphone"].ToString()),
                new System.Data.SqlClient.SqlParameter("@turnover", jch["channel_turnover"].ToString()),
                new System.Data.SqlClient.SqlParameter("@Total_people", jch["channel_Total_people"].ToString()),
                new System.Data.SqlClient.SqlParameter("@found_time", jch["channel_found_time"].ToString()),
                new System.Data.SqlClient.SqlParameter("@Annual_sales", jch["channel_Annual_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@plc", jch["channel_plc"].ToString()),
                new System.Data.SqlClient.SqlParameter("@sensor", jch["channel_sensor"].ToString()),
                new System.Data.SqlClient.SqlParameter("@servo", jch["channel_servo"].ToString()),
                new System.Data.SqlClient.SqlParameter("@vfd", jch["channel_vfd"].ToString()),
                new System.Data.SqlClient.SqlParameter("@driver", jch["channel_driver"].ToString()),
                new System.Data.SqlClient.SqlParameter("@driver_sales", jch["channel_driver_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@plc_sales", jch["channel_plc_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@sensor_sales", jch["channel_sensor_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@servo_sales", jch["channel_servo_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@vfd_sales", jch["channel_vfd_sales"].ToString()),
               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@FBigCustomerID",  FBigCustomerID),

                    };
               // Zero rows affected means no channel record exists for FBigCustomerID. In that
               // case the branch returns the failure text and does not fall back to an insert, so
               // a caller must use "add" before the first "update".
               if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("delete".Equals(operate))
            {
                // This is a soft delete keyed by FCustomerID, so status becomes 2 for every
                // channel record of the customer at once. No JSON is read in this branch, so
                // JsonData is never parsed and may hold anything.
                string sql = @"UPDATE crm_bigcustomer_channel_record 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  FCustomerID = @FBigCustomerID ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@FBigCustomerID",  FBigCustomerID),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }

            else if ("table1form1add".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Adds one brand row for the customer. The four JSON properties lastAnnual_sales,
                // client_name, client_rate and client_output are all required, because of the
                // unchecked ToString calls below.
                string sql = @"INSERT INTO crm_bigcustomer_channel_Brand
                                   (
                        FCustomerID
                        ,lastAnnual_sales
                        ,client_name
                        ,client_rate
                        ,client_output
                        ,createuser
                           )
                        VALUES(
                        @FCustomerID                        ,@lastAnnual_sales                        ,@client_name                        ,@client_rate
                        ,@client_output                        ,@createuser                        )";
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@lastAnnual_sales", jch["lastAnnual_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@client_name", jch["client_name"].ToString()),
                new System.Data.SqlClient.SqlParameter("@client_rate", jch["client_rate"].ToString()),
                new System.Data.SqlClient.SqlParameter("@client_output", jch["client_output"].ToString()),
                new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                // The insert's row count is discarded, and the branch's result depends only on the
                // cascade below. An exception from the insert still ends the method before the
                // cascade runs, so a failed insert never spreads its value.
                sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text);

                // Copies the submitted lastAnnual_sales onto every live (status 0) brand row of
                // the customer, which keeps one shared figure per customer rather than one per
                // brand row. For example, with two earlier live rows holding 300 and a submission
                // of 500, both end with 500. The new row also ends with 500 if it is stored with
                // status 0.
                string sql2 = @"UPDATE crm_bigcustomer_channel_Brand
                       SET
                    lastAnnual_sales=@lastAnnual_sales                  
                     where  FCustomerID=@FCustomerID  and status=0 ";
                System.Data.SqlClient.SqlParameter[] para2 ={                   
                new System.Data.SqlClient.SqlParameter("@lastAnnual_sales", jch["lastAnnual_sales"].ToString()),
                    new System.Data.SqlClient.SqlParameter("@FCustomerID",  FBigCustomerID)
                    };
                // If the customer has no live brand row, the cascade affects nothing. The method
                // then reports failure even though the insert before it succeeded and the new row
                // is stored.
                if (sqlHelper.ExecuteNonQuery(sql2, para2, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }

            }
            else if ("table1form1alert".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Edits one brand row chosen by key, matched against uuid. FBigCustomerID is not
                // used by this statement, only by the cascade that follows, so the two must refer
                // to the same customer for the figures to stay consistent.
                string sql = @"UPDATE crm_bigcustomer_channel_Brand
                       SET
                    lastAnnual_sales=@lastAnnual_sales
                    ,client_name=@client_name
                    ,client_rate=@client_rate
                    ,client_output=@client_output
                    ,updateuser=@updateuser
                    ,updatetime=getdate() 
                     where  uuid=@uuid";
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@lastAnnual_sales", jch["lastAnnual_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@client_name", jch["client_name"].ToString()),
                new System.Data.SqlClient.SqlParameter("@client_rate", jch["client_rate"].ToString()),
                new System.Data.SqlClient.SqlParameter("@client_output", jch["client_output"].ToString()),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  key)
                    };
                // The count from this statement is ignored, as in table1form1add. A key that
                // matches no row still produces "OK" whenever the cascade below touches at least
                // one live row of FBigCustomerID.
                sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text);

                // This is the same customer-wide lastAnnual_sales cascade as in table1form1add. It
                // runs after the single-row edit, so the edited row and its live siblings end up
                // holding the same value.
                string sql2 = @"UPDATE crm_bigcustomer_channel_Brand
                       SET
                    lastAnnual_sales=@lastAnnual_sales                  
                     where  FCustomerID=@FCustomerID  and status=0 ";
                System.Data.SqlClient.SqlParameter[] para2 ={                   
                new System.Data.SqlClient.SqlParameter("@lastAnnual_sales", jch["lastAnnual_sales"].ToString()),
                    new System.Data.SqlClient.SqlParameter("@FCustomerID",  FBigCustomerID)
                    };

                // The result reflects only the cascade, so "OK" here means that at least one live
                // brand row of the customer now carries the submitted lastAnnual_sales.
                if (sqlHelper.ExecuteNonQuery(sql2, para2, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infotable1formalert".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Edits one model row by uuid. product, model, lastyearcount and proportion are
                // all required, because the parameter list calls ToString on each without a null
                // check.
                string sql = @"UPDATE crm_bigcustomer_info_model
                       SET
                    product=@product
                    ,model=@model
                    ,lastyearcount=@lastyearcount
                    ,proportion=@proportion
                    ,updateuser=@updateuser
                    ,updatetime=getdate() 
                     where  uuid=@uuid";
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@product", jch["product"].ToString()),
                new System.Data.SqlClient.SqlParameter("@model", jch["model"].ToString()),
                new System.Data.SqlClient.SqlParameter("@lastyearcount", jch["lastyearcount"].ToString()),
                new System.Data.SqlClient.SqlParameter("@proportion", jch["proportion"].ToString()),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  key)
                    };
                // Zero affected rows means key matched no model row. No status filter is applied,
                // so a row already flagged with status 2 can still be edited and will report
                // success.
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("projecttable1formalert".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Rewrites every editable column of one project row located by key. A column whose
                // JSON property is absent is set to NULL rather than left unchanged, so a partial
                // payload clears the fields it omits.
                string sql = @"UPDATE crm_bigcustomer_project
                       SET  name=@name,
                        project_status=@project_status,
                        schedule=@schedule,
                        total=@total,
                        timeon=@timeon,
                        endtime=@endtime,
                        standalone=@standalone,
                        process_section=@process_section,
                        linebody=@linebody,
                        process_section_text=@process_section_text,
                        linebody_text=@linebody_text,
                        competitors=@competitors,
                        competitors_success=@competitors_success,
                        source=@source,
                        leading_depart=@leading_depart,
                        leading_commissioner=@leading_commissioner,
                        leading_commissioner_tel=@leading_commissioner_tel,
                        leading_manage=@leading_manage,
                        leading_manage_tel=@leading_manage_tel,
                        leading_director=@leading_director,
                        leading_director_tel=@leading_director_tel,
                        quarter1_total=@quarter1_total,
                        quarter2_total=@quarter2_total,
                        quarter3_total=@quarter3_total,
                        quarter4_total=@quarter4_total,
                        quarter1_reson=@quarter1_reson,
                        quarter2_reson=@quarter2_reson,
                        quarter3_reson=@quarter3_reson,
                        quarter4_reson=@quarter4_reson,
                        quarter1af_text=@quarter1af_text,
                        quarter2af_text=@quarter2af_text,
                        quarter3af_text=@quarter3af_text,
                        quarter4af_text=@quarter4af_text,
                        quarter1be_text=@quarter1be_text,
                        quarter2be_text=@quarter2be_text,
                        quarter3be_text=@quarter3be_text,
                        quarter4be_text=@quarter4be_text,
                        contractor_text=@contractor_text,
                        remark=@remark,      
                    updateuser=@updateuser
                    ,updatetime=getdate() 
                     where  uuid=@uuid";
                // Each value uses the pattern jch[p] != null ? text : DBNull.Value. Only an absent
                // property gives SQL NULL; a property present with a JSON null value is still a
                // JToken, not a C# null, so it goes through ToString() instead. The (object) cast
                // gives the two arms of the conditional a common type.
                System.Data.SqlClient.SqlParameter[] para ={
                new System.Data.SqlClient.SqlParameter("@name", jch["name"]!=null?jch["name"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@project_status", jch["project_status"]!=null?jch["project_status"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@schedule", jch["schedule"]!=null?jch["schedule"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@total", jch["total"]!=null?jch["total"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@timeon",jch["timeon"]!=null?jch["timeon"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@endtime", jch["endtime"]!=null?jch["endtime"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@standalone", jch["standalone"]!=null?jch["standalone"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@process_section", jch["process_section"]!=null?jch["process_section"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@linebody", jch["linebody"]!=null?jch["linebody"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@process_section_text", jch["process_section_text"]!=null?jch["process_section_text"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@linebody_text", jch["linebody_text"]!=null?jch["linebody_text"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@competitors", jch["competitors"]!=null?jch["competitors"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@competitors_success", jch["competitors_success"]!=null?jch["competitors_success"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@source", jch["source"]!=null?jch["source"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@leading_depart", jch["leading_depart"]!=null?jch["leading_depart"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@leading_commissioner", jch["leading_commissioner"]!=null?jch["leading_commissioner"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@leading_commissioner_tel", jch["leading_commissioner_tel"]!=null?jch["leading_commissioner_tel"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@leading_manage", jch["leading_manage"]!=null?jch["leading_manage"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@leading_manage_tel", jch["leading_manage_tel"]!=null?jch["leading_manage_tel"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@leading_director", jch["leading_director"]!=null?jch["leading_director"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@leading_director_tel", jch["leading_director_tel"]!=null?jch["leading_director_tel"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter1_total", jch["quarter1_total"]!=null?jch["quarter1_total"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter2_total", jch["quarter2_total"]!=null?jch["quarter2_total"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter3_total", jch["quarter3_total"]!=null?jch["quarter3_total"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter4_total", jch["quarter4_total"]!=null?jch["quarter4_total"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter1_reson", jch["quarter1_reson"]!=null?jch["quarter1_reson"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter2_reson", jch["quarter2_reson"]!=null?jch["quarter2_reson"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter3_reson", jch["quarter3_reson"]!=null?jch["quarter3_reson"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter4_reson", jch["quarter4_reson"]!=null?jch["quarter4_reson"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter1af_text", jch["quarter1af_text"]!=null?jch["quarter1af_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter2af_text", jch["quarter2af_text"]!=null?jch["quarter2af_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter3af_text", jch["quarter3af_text"]!=null?jch["quarter3af_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter4af_text", jch["quarter4af_text"]!=null?jch["quarter4af_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter1be_text", jch["quarter1be_text"]!=null?jch["quarter1be_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter2be_text", jch["quarter2be_text"]!=null?jch["quarter2be_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter3be_text", jch["quarter3be_text"]!=null?jch["quarter3be_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter4be_text", jch["quarter4be_text"]!=null?jch["quarter4be_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@contractor_text", jch["contractor_text"]!=null?jch["contractor_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@remark", jch["remark"]!=null?jch["remark"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  key)
                    };
                // A key that matches no project row yields the failure text. There is no status
                // check, so a project flagged with status 2 can still be edited through this
                // branch.
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infotable1formadd".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Inserts a model row with the same four required properties that
                // infotable1formalert edits. FBigCustomerID ties the row to the customer, and key
                // is not used.
                string sql = @"INSERT INTO crm_bigcustomer_info_model
                                   (
                        FCustomerID
                        ,product
                        ,model
                        ,lastyearcount
                        ,proportion
                        ,createuser
                           )
                        VALUES(
                        @FCustomerID ,@product ,@model ,@lastyearcount ,@proportion ,@createuser )";
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@product", jch["product"].ToString()),
                new System.Data.SqlClient.SqlParameter("@model", jch["model"].ToString()),
                new System.Data.SqlClient.SqlParameter("@lastyearcount", jch["lastyearcount"].ToString()),
                new System.Data.SqlClient.SqlParameter("@proportion", jch["proportion"].ToString()),
                new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                // A successful single-row insert reports 1. Any missing property has already
                // thrown before this point, so this comparison sees only database outcomes.
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("projecttable1formadd".Equals(operate))
            {
                // This is the only branch that catches exceptions. Parse, conversion and database
                // errors come back as the full ex.ToString() text, stack trace included, in place
                // of the failure text, so a caller that tests only for "OK" treats it as one more
                // failure.
                try
                {
                    JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                    // Inserts a project with the same columns that projecttable1formalert edits,
                    // plus FCustomerID and createuser. Every JSON-sourced column accepts an absent
                    // property and stores NULL for it.
                    string sql = @"INSERT INTO crm_bigcustomer_project
                                   (
                        FCustomerID,name,project_status,schedule,total,timeon,endtime,standalone,process_section
          ,linebody,process_section_text,linebody_text,competitors,competitors_success,source
          ,leading_depart,leading_commissioner,leading_commissioner_tel,leading_manage,leading_manage_tel,leading_director,leading_director_tel
          ,quarter1_total,quarter2_total,quarter3_total,quarter4_total,quarter1_reson,quarter2_reson,quarter3_reson,quarter4_reson,quarter1af_text,quarter2af_text,quarter3af_text,quarter4af_text,quarter1be_text,quarter2be_text,quarter3be_text,quarter4be_text,contractor_text,remark,createuser
                           )
                        VALUES(
                        @FCustomerID ,@name,@project_status,@schedule,@total,@timeon,@endtime,@standalone,@process_section
          ,@linebody,@process_section_text,@linebody_text,@competitors,@competitors_success,@source
          ,@leading_depart,@leading_commissioner,@leading_commissioner_tel,@leading_manage,@leading_manage_tel,@leading_director,@leading_director_tel
          ,@quarter1_total,@quarter2_total,@quarter3_total,@quarter4_total,@quarter1_reson,@quarter2_reson,@quarter3_reson,@quarter4_reson,@quarter1af_text,@quarter2af_text,@quarter3af_text,@quarter4af_text,@quarter1be_text,@quarter2be_text,@quarter3be_text,@quarter4be_text,@contractor_text,@remark,@createuser )";
                    // Forty JSON-sourced parameters follow, one per column after FCustomerID and
                    // before createuser. Adding a column means adding it to both lists in the SQL
                    // and here, with names matching the @-placeholders, or SQL Server reports an
                    // undeclared variable.
                    System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@name", jch["name"]!=null?jch["name"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@project_status", jch["project_status"]!=null?jch["project_status"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@schedule", jch["schedule"]!=null?jch["schedule"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@total", jch["total"]!=null?jch["total"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@timeon",jch["timeon"]!=null?jch["timeon"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@endtime", jch["endtime"]!=null?jch["endtime"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@standalone", jch["standalone"]!=null?jch["standalone"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@process_section", jch["process_section"]!=null?jch["process_section"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@linebody", jch["linebody"]!=null?jch["linebody"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@process_section_text", jch["process_section_text"]!=null?jch["process_section_text"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@linebody_text", jch["linebody_text"]!=null?jch["linebody_text"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@competitors", jch["competitors"]!=null?jch["competitors"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@competitors_success", jch["competitors_success"]!=null?jch["competitors_success"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@source", jch["source"]!=null?jch["source"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@leading_depart", jch["leading_depart"]!=null?jch["leading_depart"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@leading_commissioner", jch["leading_commissioner"]!=null?jch["leading_commissioner"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@leading_commissioner_tel", jch["leading_commissioner_tel"]!=null?jch["leading_commissioner_tel"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@leading_manage", jch["leading_manage"]!=null?jch["leading_manage"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@leading_manage_tel", jch["leading_manage_tel"]!=null?jch["leading_manage_tel"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@leading_director", jch["leading_director"]!=null?jch["leading_director"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@leading_director_tel", jch["leading_director_tel"]!=null?jch["leading_director_tel"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter1_total", jch["quarter1_total"]!=null?jch["quarter1_total"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter2_total", jch["quarter2_total"]!=null?jch["quarter2_total"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter3_total", jch["quarter3_total"]!=null?jch["quarter3_total"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter4_total", jch["quarter4_total"]!=null?jch["quarter4_total"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter1_reson", jch["quarter1_reson"]!=null?jch["quarter1_reson"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter2_reson", jch["quarter2_reson"]!=null?jch["quarter2_reson"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter3_reson", jch["quarter3_reson"]!=null?jch["quarter3_reson"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter4_reson", jch["quarter4_reson"]!=null?jch["quarter4_reson"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter1af_text", jch["quarter1af_text"]!=null?jch["quarter1af_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter2af_text", jch["quarter2af_text"]!=null?jch["quarter2af_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter3af_text", jch["quarter3af_text"]!=null?jch["quarter3af_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter4af_text", jch["quarter4af_text"]!=null?jch["quarter4af_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter1be_text", jch["quarter1be_text"]!=null?jch["quarter1be_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter2be_text", jch["quarter2be_text"]!=null?jch["quarter2be_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter3be_text", jch["quarter3be_text"]!=null?jch["quarter3be_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@quarter4be_text", jch["quarter4be_text"]!=null?jch["quarter4be_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@contractor_text", jch["contractor_text"]!=null?jch["contractor_text"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@remark", jch["remark"]!=null?jch["remark"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                    if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                    {
                        return "OK";
                    }
                    else
                    {
                        return "操作失败";
                    }
                }
                catch (Exception ex)
                {
                    return ex.ToString();
                }

            }
            else if ("projecttable1formdelete".Equals(operate))
            {
                // Soft-deletes one project by uuid. Only this row's status changes; rows in other
                // tables that carry the same FCustomerID are not touched by this statement.
                string sql = @"UPDATE crm_bigcustomer_project 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("biginfoRecovery".Equals(operate))
            {
                // Guard query for the org-structure rule. The left join pairs only the org row
                // whose FNumber equals the literal shown with its entries, and the WHERE counts
                // rows whose entry user is FUserID. When FUserID equals one of the three literal
                // IDs, the OR is true for every row of crm_OrgStructure, so the count equals that
                // table's row count rather than 1.
                string sql0 = @" 	select count(1) flags from crm_OrgStructure a 
	                left join crm_OrgStructureEntry b on a.FNumber='W-8800-8802' and a.fid=b.fid
	                where b.FUserID=@FUserID or @FUserID=2  or @FUserID=4465 or @FUserID=5509 ";
                System.Data.SqlClient.SqlParameter[] param0 ={ new System.Data.SqlClient.SqlParameter("@FUserID", FUserID) };
                // Separate arrays feed the ownership check (para), the duplicate lookup (para1)
                // and the final update (para2). SqlClient refuses to add a parameter object to a
                // command while it still belongs to another command's collection, so the same
                // values are wrapped again rather than shared.
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                System.Data.SqlClient.SqlParameter[] para1 ={                  
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                // string.Format has no placeholders here and returns the text unchanged. The uuid
                // and the user are bound as parameters, and @updateuser is compared with the
                // manager column.
                string sql2 = string.Format(@"select count(1) from crm_bigcustomer_info where uuid=@uuid and manager=@updateuser ");
                // Access rule: the user may proceed if they are the manager of this info row, or
                // if the org-structure query counts at least one row. The && short-circuits, so
                // the org-structure query runs only when the ownership count is below 1. For
                // example, a non-manager with no matching entry gets 0 and 0 and receives the
                // refusal text, while a manager gets 1 and the second query is skipped.
                if (sqlHelper.ExecuteScalar(sql2, para) < 1 && sqlHelper.ExecuteScalar(sql0, param0) < 1)
                {
                    return "你不是该资料的负责人，无权更改资料状态";
                }
                else
                {
                    // Before restoring, looks for another live row (status 0, different uuid) with
                    // the same name as this one; the subquery fetches this row's name through its
                    // uuid. Only one match is read, and with no ORDER BY, which row TOP 1 picks
                    // among several is unspecified.
                    string sql1 = string.Format(@"select top 1 uuid_show,manager_name,organization_name from crm_bigcustomer_info where name in(select name from crm_bigcustomer_info where uuid=@uuid)  and status=0 and uuid<>@uuid ");
                    // GetDataSet is used here instead of ExecuteScalar because the message needs
                    // three columns. The first table of the result holds the rows of this single
                    // SELECT.
                    System.Data.DataSet ds = sqlHelper.GetDataSet(sql1, para1, System.Data.CommandType.Text);
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // Restoring would make a second live record with the same name, so the
                        // branch stops and reports the existing record's uuid_show, manager_name
                        // and organization_name, in that column order and separated by newlines. A
                        // NULL column shows as empty text, because DBNull.ToString() returns an
                        // empty string.
                        return "该同名资料已存在\n 资料编号:" + ds.Tables[0].Rows[0][0].ToString() + "\n 负责人:" + ds.Tables[0].Rows[0][1].ToString() + "\n 管理机构:" + ds.Tables[0].Rows[0][2].ToString();

                    }
                    else
                    {

                        // Reached only after both guards pass. Setting status to 0 makes the row
                        // live again, so the name-uniqueness check above must run first to keep at
                        // most one live row per name from this path.
                        string sql = @"UPDATE crm_bigcustomer_info 
                        set   status=0
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                        System.Data.SqlClient.SqlParameter[] para2 ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };

                        // Zero affected rows is possible only if the row disappeared between the
                        // guard queries and this update, since the ownership check already found
                        // the uuid or the org check allowed the user.
                        if (sqlHelper.ExecuteNonQuery(sql, para2, System.Data.CommandType.Text) > 0)
                        {
                            return "OK";
                        }
                        else
                        {
                            return "操作失败";
                        }
                    }
                }
            }
            else if ("biginfodelete".Equals(operate))
            {
                // Same org-structure guard as in biginfoRecovery, so deleting needs the same
                // permission as restoring. There is no name check here, because setting status 2
                // cannot create a duplicate live name.
                string sql0 = @" 	select count(1) flags from crm_OrgStructure a 
	                left join crm_OrgStructureEntry b on a.FNumber='W-8800-8802' and a.fid=b.fid
	                where b.FUserID=@FUserID or @FUserID=2  or @FUserID=4465 or @FUserID=5509 ";
                System.Data.SqlClient.SqlParameter[] param0 ={ new System.Data.SqlClient.SqlParameter("@FUserID", FUserID) };
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                string sql1 = string.Format(@"select count(1) from crm_bigcustomer_info where uuid=@uuid and manager=@updateuser ");

                // Ownership or org-structure membership is required, tested in the same
                // short-circuit order as in the restore branch, so a manager never triggers the
                // org-structure query.
                if (sqlHelper.ExecuteScalar(sql1, para) < 1 && sqlHelper.ExecuteScalar(sql0, param0) < 1)
                {
                    return "你不是该资料的负责人，无权更改资料状态";
                }
                else
                {
                    // Flags only the info row itself with status 2. Rows in the detail, contact
                    // and team tables keep their own status, and restoring this row later does not
                    // change them either.
                    string sql = @"UPDATE crm_bigcustomer_info 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                    System.Data.SqlClient.SqlParameter[] para2 ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };

                    if (sqlHelper.ExecuteNonQuery(sql, para2, System.Data.CommandType.Text) > 0)
                    {
                        return "OK";
                    }
                    else
                    {
                        return "操作失败";
                    }
                }
            }
            else if ("infotable1formdelete".Equals(operate))
            {
                // Removes one model row by uuid. This is the plain delete pattern: no JSON is
                // read, status becomes 2, updateuser and getdate() are stamped, and a key matching
                // nothing gives the failure text.
                string sql = @"UPDATE crm_bigcustomer_info_model 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("detailedRadarsFormdelete".Equals(operate))
            {
                // Unlike the other delete branches, key is matched against group_uuid, and
                // FCustomerID restricts the match to the given customer. Every radar row in that
                // group is flagged at once, so a group of three rows reports 3 and returns "OK".
                string sql = @"UPDATE crm_bigcustomer_infodetail_radars 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  group_uuid = @group_uuid and FCustomerID=@FCustomerID ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@group_uuid",  key),
                new System.Data.SqlClient.SqlParameter("@FCustomerID",  FBigCustomerID),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }

            else if ("infodetailedtable1Formalert".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Edits one contact row by uuid. All six business columns are rewritten, and an
                // absent property writes NULL over the stored value.
                string sql = @"UPDATE crm_bigcustomer_infodetail_contacts
                       SET  depart=@depart
                    ,jobname=@jobname
                    ,name=@name
                    ,phone=@phone
                    ,qq_wx=@qq_wx
                    ,remark=@remark
                    ,updateuser=@updateuser
                    ,updatetime=getdate() 
                     where  uuid=@uuid";
                System.Data.SqlClient.SqlParameter[] para ={
                new System.Data.SqlClient.SqlParameter("@depart", jch["depart"]!=null?jch["depart"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@jobname", jch["jobname"]!=null?jch["jobname"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@name", jch["name"]!=null?jch["name"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@phone", jch["phone"]!=null?jch["phone"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@qq_wx", jch["qq_wx"]!=null?jch["qq_wx"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@remark", jch["remark"]!=null?jch["remark"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  key)
                    };
                // Zero affected rows means key matched no contact row. Flagged rows are not
                // excluded, so a contact with status 2 can still be edited.
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("teamtable1Formalert".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Edits one team-member row by uuid with depart, groups, name, phone and qq_wx.
                // This table has no remark column, unlike the contact table edited just above.
                string sql = @"UPDATE crm_bigcustomer_wot
                       SET  depart=@depart
                    ,groups=@groups
                    ,name=@name
                    ,phone=@phone
                    ,qq_wx=@qq_wx
                    ,updateuser=@updateuser
                    ,updatetime=getdate() 
                     where  uuid=@uuid";
                System.Data.SqlClient.SqlParameter[] para ={
                new System.Data.SqlClient.SqlParameter("@depart", jch["depart"]!=null?jch["depart"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@groups", jch["groups"]!=null?jch["groups"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@name", jch["name"]!=null?jch["name"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@phone", jch["phone"]!=null?jch["phone"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@qq_wx", jch["qq_wx"]!=null?jch["qq_wx"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  key)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("teamtable2Formalert".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // TeamStartTime and TeamEndTime are sent as text and converted by SQL Server to
                // whatever types the columns have. A string the server cannot convert makes the
                // update throw instead of returning the failure text.
                string sql = @"UPDATE crm_BigCustomer_WOT_Project
                       SET  TeamStartTime=@TeamStartTime
                    ,TeamEndTime=@TeamEndTime
                    ,project=@project
                    ,updateuser=@updateuser
                    ,updatetime=getdate() 
                     where  uuid=@uuid";
                System.Data.SqlClient.SqlParameter[] para ={
                new System.Data.SqlClient.SqlParameter("@TeamStartTime", jch["TeamStartTime"]!=null?jch["TeamStartTime"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@TeamEndTime", jch["TeamEndTime"]!=null?jch["TeamEndTime"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@project", jch["project"]!=null?jch["project"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  key)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infodetailedtable2Formalert".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Edits a competitive-product row by uuid. price, eau and eau_percentage arrive as
                // text, and any numeric conversion happens in SQL Server, so non-numeric input
                // fails there.
                string sql = @"UPDATE crm_bigcustomer_infodetail_competitive
                       SET
                    brand=@brand  ,model=@model,price=@price,eau=@eau,eau_percentage=@eau_percentage,supplier=@supplier,used_devices=@used_devices
                    ,reason=@reason
                    ,remark=@remark
                    ,updateuser=@updateuser
                    ,updatetime=getdate() 
                     where  uuid=@uuid";
                System.Data.SqlClient.SqlParameter[] para ={
                new System.Data.SqlClient.SqlParameter("@brand", jch["brand"]!=null?jch["brand"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@model", jch["model"]!=null?jch["model"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@price", jch["price"]!=null?jch["price"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@eau", jch["eau"]!=null?jch["eau"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@eau_percentage", jch["eau_percentage"]!=null?jch["eau_percentage"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@supplier", jch["supplier"]!=null?jch["supplier"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@used_devices", jch["used_devices"]!=null?jch["used_devices"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@reason", jch["reason"]!=null?jch["reason"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@remark", jch["remark"]!=null?jch["remark"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  key)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infodetailedtable3Formalert".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Edits one product row by uuid. An absent JSON property writes NULL into its
                // column, while a property present as an empty string stores that empty string.
                string sql = @"UPDATE crm_bigcustomer_infodetail_products
                       SET
                    project=@project,brand=@brand  ,series=@series,eau=@eau,supplier=@supplier,remark=@remark
                    ,updateuser=@updateuser
                    ,updatetime=getdate() 
                     where  uuid=@uuid";
                System.Data.SqlClient.SqlParameter[] para ={
                new System.Data.SqlClient.SqlParameter("@project", jch["project"]!=null?jch["project"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@brand", jch["brand"]!=null?jch["brand"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@series", jch["series"]!=null?jch["series"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@eau", jch["eau"]!=null?jch["eau"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@supplier", jch["supplier"]!=null?jch["supplier"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@remark", jch["remark"]!=null?jch["remark"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  key)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infodetailedtable1Formadd".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Inserts a contact. key becomes the row's group_uuid and FBigCustomerID its
                // FCustomerID, while the six contact fields come from the JSON and may be absent.
                string sql = @"INSERT INTO crm_bigcustomer_infodetail_contacts
                                   (
                        FCustomerID,group_uuid
                        ,depart,jobname,name,phone,qq_wx,remark,createuser
                           )
                        VALUES(
                        @FCustomerID ,@group_uuid ,@depart ,@jobname ,@name ,@phone,@qq_wx,@remark,@createuser )";
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
new System.Data.SqlClient.SqlParameter("@group_uuid", key),
                new System.Data.SqlClient.SqlParameter("@depart", jch["depart"]!=null?jch["depart"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@jobname",jch["jobname"]!=null?jch["jobname"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@name", jch["name"]!=null?jch["name"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@phone",jch["phone"]!=null? jch["phone"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@qq_wx",jch["qq_wx"]!=null?jch["qq_wx"].ToString():(object)DBNull.Value),
new System.Data.SqlClient.SqlParameter("@remark", jch["remark"]!=null?jch["remark"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infodetailedtable1Formadd2".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Builds one INSERT ... SELECT ... UNION ALL statement that adds four contact rows
                // in a single round trip. Because it is one statement, SQL Server stores all four
                // rows or none of them.
                string sql0 = @"INSERT INTO crm_bigcustomer_infodetail_contacts
                                   (
                        FCustomerID,group_uuid
                        ,depart,jobname,name,phone,qq_wx,createuser
                           )";

                // Each SELECT carries its own numbered parameter set, suffixes 1 to 4, because a
                // parameter name can appear only once in a command's collection.
                // Environment.NewLine only separates the pieces in the SQL text.
                string sql1 = @" select @FBigCustomerID1,@group_uuid1,@depart1,@jobname1,@name1,@phone1,@qq_wx1,@createuser1 " + Environment.NewLine;
                string sql2 = @" union all select @FBigCustomerID2,@group_uuid2,@depart2,@jobname2,@name2,@phone2,@qq_wx2,@createuser2 " + Environment.NewLine;
                string sql3 = @" union all select @FBigCustomerID3,@group_uuid3,@depart3,@jobname3,@name3,@phone3,@qq_wx3,@createuser3 " + Environment.NewLine;
                string sql4 = @" union all select @FBigCustomerID4,@group_uuid4,@depart4,@jobname4,@name4,@phone4,@qq_wx4,@createuser4 " + Environment.NewLine;
                // The four rows share the customer, group_uuid, depart and createuser, and differ
                // in a fixed jobname literal and in name, phone and qq_wx, read with the suffixes
                // zj, jl, gcs and zy in turn. An absent suffix property still produces its row, so
                // a payload with only the zj fields inserts four rows, three of them with NULL
                // name, phone and qq_wx.
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@FBigCustomerID1", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@group_uuid1", key),
                new System.Data.SqlClient.SqlParameter("@depart1", jch["depart"]!=null?jch["depart"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@jobname1", "总监"),
                new System.Data.SqlClient.SqlParameter("@name1", jch["namezj"]!=null ?jch["namezj"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@phone1", jch["phonezj"]!=null? jch["phonezj"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@qq_wx1",jch["qq_wxzj"]!=null?jch["qq_wxzj"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@createuser1", FUserID),
                  new System.Data.SqlClient.SqlParameter("@FBigCustomerID2", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@group_uuid2", key),
                new System.Data.SqlClient.SqlParameter("@depart2", jch["depart"]!=null?jch["depart"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@jobname2", "经理"),
                new System.Data.SqlClient.SqlParameter("@name2", jch["namejl"]!=null ?jch["namejl"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@phone2", jch["phonejl"]!=null? jch["phonejl"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@qq_wx2",jch["qq_wxjl"]!=null?jch["qq_wxjl"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@createuser2", FUserID),
                  new System.Data.SqlClient.SqlParameter("@FBigCustomerID3", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@group_uuid3", key),
                new System.Data.SqlClient.SqlParameter("@depart3", jch["depart"]!=null?jch["depart"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@jobname3", "工程师（主管）"),
                new System.Data.SqlClient.SqlParameter("@name3", jch["namegcs"]!=null ?jch["namegcs"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@phone3", jch["phonegcs"]!=null? jch["phonegcs"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@qq_wx3",jch["qq_wxgcs"]!=null?jch["qq_wxgcs"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@createuser3", FUserID),
                 new System.Data.SqlClient.SqlParameter("@FBigCustomerID4", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@group_uuid4", key),
                new System.Data.SqlClient.SqlParameter("@depart4", jch["depart"]!=null?jch["depart"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@jobname4", "专员/助理"),
                new System.Data.SqlClient.SqlParameter("@name4", jch["namezy"]!=null ?jch["namezy"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@phone4", jch["phonezy"]!=null? jch["phonezy"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@qq_wx4",jch["qq_wxzy"]!=null?jch["qq_wxzy"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@createuser4", FUserID)
                 
                    };


                // The pieces are joined in order sql0 + sql1 + sql2 + sql3 + sql4, so sql1
                // supplies the first SELECT that the UNION ALL lines extend. A successful run
                // reports 4 rows, and any positive count returns "OK".
                if (sqlHelper.ExecuteNonQuery(sql0 + sql1 + sql2 + sql3 + sql4, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("teamtable1Formadd".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Inserts a team member. The row is tied to the customer only through FCustomerID,
                // and key is not used here.
                string sql = @"INSERT INTO crm_bigcustomer_wot
                                   (
                        FCustomerID
                        ,depart,groups,name,phone,qq_wx,createuser
                           )
                        VALUES(
                        @FCustomerID,@depart ,@groups ,@name ,@phone,@qq_wx,@createuser )";
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@depart", jch["depart"]!=null?jch["depart"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@groups", jch["groups"]!=null?jch["groups"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@name", jch["name"]!=null?jch["name"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@phone", jch["phone"]!=null?jch["phone"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@qq_wx", jch["qq_wx"]!=null?jch["qq_wx"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("teamtable2Formadd".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Inserts a team project for the customer. Start and end times are passed as text,
                // as in teamtable2Formalert, and key is not used.
                string sql = @"INSERT INTO crm_BigCustomer_WOT_Project
                                   (
                        FCustomerID
                        ,TeamStartTime,TeamEndTime,project,createuser
                           )
                        VALUES(
                        @FCustomerID,@TeamStartTime,@TeamEndTime,@project,@createuser )";
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@TeamStartTime", jch["TeamStartTime"]!=null?jch["TeamStartTime"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@TeamEndTime", jch["TeamEndTime"]!=null?jch["TeamEndTime"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@project", jch["project"]!=null?jch["project"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infodetailedtable2Formadd".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Inserts a competitive-product row under group_uuid = key. Every JSON-sourced
                // column accepts an absent property and stores NULL for it.
                string sql = @"INSERT INTO crm_bigcustomer_infodetail_competitive
                                   (
                        FCustomerID,group_uuid
                        ,brand,model,price,eau,eau_percentage,supplier,used_devices,reason,remark,createuser
                           )
                        VALUES(
                        @FCustomerID ,@group_uuid ,@brand,@model,@price,@eau,@eau_percentage,@supplier,@used_devices,@reason,@remark,@createuser )";
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
new System.Data.SqlClient.SqlParameter("@group_uuid", key),
                 new System.Data.SqlClient.SqlParameter("@brand", jch["brand"]!=null?jch["brand"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@model", jch["model"]!=null?jch["model"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@price", jch["price"]!=null?jch["price"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@eau", jch["eau"]!=null?jch["eau"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@eau_percentage",jch["eau_percentage"]!=null? jch["eau_percentage"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@supplier", jch["supplier"]!=null?jch["supplier"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@used_devices",jch["used_devices"]!=null?jch["used_devices"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@reason", jch["reason"]!=null?jch["reason"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@remark", jch["remark"]!=null?jch["remark"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infodetailedtable3Formadd".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Inserts a product row under group_uuid = key. The trailing comma after
                // group_uuid in the column list continues the list onto the next line, which still
                // holds nine columns, matching the nine values.
                string sql = @"INSERT INTO crm_bigcustomer_infodetail_products
                                   (
                        FCustomerID,group_uuid,
                        project,brand,series,eau,supplier,remark,createuser
                           )
                        VALUES(
                        @FCustomerID ,@group_uuid,@project ,@brand,@series,@eau,@supplier,@remark,@createuser )";
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
new System.Data.SqlClient.SqlParameter("@group_uuid", key),
                 new System.Data.SqlClient.SqlParameter("@project", jch["project"]!=null?jch["project"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@brand", jch["brand"]!=null?jch["brand"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@series", jch["series"]!=null?jch["series"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@eau", jch["eau"]!=null?jch["eau"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@supplier", jch["supplier"]!=null?jch["supplier"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@remark", jch["remark"]!=null?jch["remark"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infodetailedtable1Formdelete".Equals(operate))
            {
                // Soft-deletes one contact by uuid, following the model-delete pattern. JsonData
                // is not parsed in this branch.
                string sql = @"UPDATE crm_bigcustomer_infodetail_contacts 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("teamtable1Formdelete".Equals(operate))
            {
                // Soft-deletes one team member by uuid. The team-project and experience rows of
                // the same customer are left unchanged.
                string sql = @"UPDATE crm_bigcustomer_wot 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("teamtable2Formdelete".Equals(operate))
            {
                // Soft-deletes one team-project row by uuid. The key must be the project row's
                // uuid, not the customer ID.
                string sql = @"UPDATE crm_BigCustomer_WOT_Project 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infodetailedtable2Formdelete".Equals(operate))
            {
                // Soft-deletes one competitive-product row by uuid. Other rows sharing its
                // group_uuid keep their status.
                string sql = @"UPDATE crm_bigcustomer_infodetail_competitive 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infodetailedtable3Formdelete".Equals(operate))
            {
                // Soft-deletes one product row by uuid, with the same stamping of updateuser and
                // updatetime as the other deletes.
                string sql = @"UPDATE crm_bigcustomer_infodetail_products 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("strupeopledelete".Equals(operate))
            {
                // Soft-deletes one row of crm_bigcustomer_Strupeople by uuid. No child check is
                // made here, unlike the structure-node deletes below.
                string sql = @"UPDATE crm_bigcustomer_Strupeople  
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("table1form1delete".Equals(operate))
            {
                // Flags one brand row with status 2. Unlike add and edit, this branch does not
                // recompute lastAnnual_sales or cascade it to the remaining live rows.
                string sql = @"UPDATE crm_bigcustomer_channel_Brand 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("table1form2add".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // The JSON property tops is stored in the column brand_top, while the SQL
                // parameter keeps the JSON name, @tops. All four JSON properties are required,
                // because of the unchecked ToString calls.
                string sql = @"INSERT INTO crm_bigcustomer_channel_Brand_slave
                                   (
                        FCustomerID
                        ,brand_top
                        ,brand
                        ,Annual_sales
                        ,Support_policy
                        ,createuser
                           )
                        VALUES(
                        @FCustomerID ,@tops ,@brand ,@Annual_sales ,@Support_policy ,@createuser )";
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@tops", jch["tops"].ToString()),
                new System.Data.SqlClient.SqlParameter("@brand", jch["brand"].ToString()),
                new System.Data.SqlClient.SqlParameter("@Annual_sales", jch["Annual_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@Support_policy", jch["Support_policy"].ToString()),
                new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("table1form2alert".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // This edit uses the same tops-to-brand_top mapping as the insert. It is selected
                // by uuid = key and does not cascade anything to other rows.
                string sql = @"UPDATE crm_bigcustomer_channel_Brand_slave
                       SET
                    brand_top=@tops
                    ,brand=@brand
                    ,Annual_sales=@Annual_sales
                    ,Support_policy=@Support_policy
                    ,updateuser=@updateuser
                    ,updatetime=getdate() 
                     where  uuid=@uuid";
                System.Data.SqlClient.SqlParameter[] para ={               
                new System.Data.SqlClient.SqlParameter("@tops", jch["tops"].ToString()),
                new System.Data.SqlClient.SqlParameter("@brand", jch["brand"].ToString()),
                new System.Data.SqlClient.SqlParameter("@Annual_sales", jch["Annual_sales"].ToString()),
                new System.Data.SqlClient.SqlParameter("@Support_policy", jch["Support_policy"].ToString()),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  key)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("table1form2delete".Equals(operate))
            {
                // Soft-deletes one row of the brand table edited above, by uuid.
                string sql = @"UPDATE crm_bigcustomer_channel_Brand_slave 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("gjjldelete".Equals(operate))
            {
                // Soft-deletes one follow-up record by uuid. JsonData is not parsed.
                string sql = @"UPDATE crm_bigcustomer_follow 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("shwxjldelete".Equals(operate))
            {
                // Soft-deletes one row of crm_bigcustomer_AfterSales by uuid.
                string sql = @"UPDATE crm_bigcustomer_AfterSales 
                                     set   status=2
                                     ,updateuser=@updateuser
                                     ,updatetime= getdate()
                                      WHERE  uuid = @uuid ";
                System.Data.SqlClient.SqlParameter[] para ={               
                                         new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                                     new System.Data.SqlClient.SqlParameter("@uuid",  key),
                                         };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("strudelete".Equals(operate))
            {
                System.Data.SqlClient.SqlParameter[] para1 ={                  
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                // A structure node counts as having children when a live row (status 0) names it
                // in panel; children already flagged with status 2 do not block deletion. For
                // example, a node with two children, one of them already deleted, still has one
                // live child and is refused.
                string sql1 = string.Format(@"select count(1) from crm_bigcustomer_Structure  where panel=@uuid and status=0");
                if (sqlHelper.ExecuteScalar(sql1, para1) > 0)
                {
                    return "拥有子元素的结点不可以删除";
                }
                else
                {
                    // Reached only when the node has no live children. Because the check and this
                    // update run as separate commands, a child added in between is not seen.
                    string sql = @"UPDATE crm_bigcustomer_Structure 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                    System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                    if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                    {
                        return "OK";
                    }
                    else
                    {
                        return "操作失败";
                    }
                }
            }
            else if ("strudelete2".Equals(operate))
            {

                // strudelete2 runs the same child check and update as strudelete, so the two
                // operate values behave identically.
                System.Data.SqlClient.SqlParameter[] para1 ={                  
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                string sql1 = string.Format(@"select count(1) from crm_bigcustomer_Structure  where panel=@uuid and status=0");
                if (sqlHelper.ExecuteScalar(sql1, para1) > 0)
                {
                    return "拥有子元素的结点不可以删除";
                }
                else
                {
                    string sql = @"UPDATE crm_bigcustomer_Structure 
                        set   status=2
                        ,updateuser=@updateuser
                        ,updatetime= getdate()
                         WHERE  uuid = @uuid ";
                    System.Data.SqlClient.SqlParameter[] para ={               
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                new System.Data.SqlClient.SqlParameter("@uuid",  key),
                    };
                    if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                    {
                        return "OK";
                    }
                    else
                    {
                        return "操作失败";
                    }
                }
            }
            else if ("gjjladd".Equals(operate))
            {


                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Inserts a follow-up record. Visittime goes through CONVERT(date, ..., 20), so
                // only the date part of the text is stored and a trailing time is dropped.
                string sql = @"INSERT INTO dbo.crm_bigcustomer_follow
	            (FCustomerID,Visittime,visitdepart,visitway,Visitor,visitobject
	            ,depart,follow,problem,problempoint,problemdetail,problemdone,problemlevel
	            ,createuser ) VALUES 
	            (@FCustomerID,CONVERT(date, @Visittime,20),@visitdepart,@visitway,@Visitor,@visitobject
	            ,@depart,@follow,@problem,@problempoint,@problemdetail,@problemdone,@problemlevel,@createuser)";

                // Visittime and visitdepart are read without a null check, so these two properties
                // are required. The other properties may be absent and then store NULL.
                System.Data.SqlClient.SqlParameter[] para ={                   
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
                 new System.Data.SqlClient.SqlParameter("@Visittime",  jch["Visittime"].ToString()),
                 new System.Data.SqlClient.SqlParameter("@visitdepart", jch["visitdepart"].ToString()),
                 new System.Data.SqlClient.SqlParameter("@visitway",  jch["visitway"]!=null? jch["visitway"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@Visitor",  jch["Visitor"]!=null? jch["Visitor"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@visitobject",  jch["visitobject"]!=null? jch["visitobject"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@depart",  jch["depart"]!=null?jch["depart"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@follow",  jch["follow"]!=null?jch["follow"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@problem",  jch["problem"]!=null?jch["problem"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@problempoint", jch["problempoint"]!=null? jch["problempoint"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@problemdetail", jch["problemdetail"]!=null? jch["problemdetail"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@problemdone", jch["problemdone"]!=null? jch["problemdone"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@problemlevel", jch["problemlevel"]!=null? jch["problemlevel"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("gjjlalert".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Edits one follow-up record by uuid. Every column is rewritten, so an optional
                // property left out of the payload overwrites the stored value with NULL.
                string sql = @"update dbo.crm_bigcustomer_follow
                    set Visittime=CONVERT(date, @Visittime,20),visitdepart=@visitdepart,
                     visitway=@visitway,Visitor=@Visitor,visitobject=@visitobject,depart=@depart
	            ,follow=@follow ,problem=@problem,problempoint=@problempoint,problemdetail=@problemdetail,
	             problemdone=@problemdone,problemlevel=@problemlevel,updateuser=@updateuser,updatetime=getdate()
	             where uuid=@uuid";

                // Here too, Visittime and visitdepart must be present in the JSON. A missing one
                // throws NullReferenceException while this array is being built.
                System.Data.SqlClient.SqlParameter[] para ={                   
                new System.Data.SqlClient.SqlParameter("@Visittime",  jch["Visittime"].ToString()),
                 new System.Data.SqlClient.SqlParameter("@visitdepart", jch["visitdepart"].ToString()),
                 new System.Data.SqlClient.SqlParameter("@visitway",  jch["visitway"]!=null? jch["visitway"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@Visitor",  jch["Visitor"]!=null? jch["Visitor"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@visitobject",  jch["visitobject"]!=null? jch["visitobject"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@depart",  jch["depart"]!=null?jch["depart"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@follow",  jch["follow"]!=null?jch["follow"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@problem",  jch["problem"]!=null?jch["problem"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@problempoint", jch["problempoint"]!=null? jch["problempoint"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@problemdetail", jch["problemdetail"]!=null? jch["problemdetail"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@problemdone", jch["problemdone"]!=null? jch["problemdone"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@problemlevel", jch["problemlevel"]!=null? jch["problemlevel"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                 new System.Data.SqlClient.SqlParameter("@uuid", key)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infoform1update".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Updates the info row or rows matching FCustomerID, not uuid, and ignores key.
                // levels is required; the other properties may be absent and then become NULL.
                // infoform2update, by contrast, selects its row by uuid = key.
                string sql = @"update dbo.crm_bigcustomer_info set 
	            levels=@levels,industry=@industry,state=@state,scale=@scale,address=@address,main_business=@main_business,
                                equipment=@equipment,annual_turnover=@annual_turnover,deliver=@deliver ,payment=@payment,
                                concession=@concession ,concession_model=@concession_model,updateuser=@updateuser, updatetime=getdate()  
	             where FCustomerID=@FCustomerID 
	            ";

                System.Data.SqlClient.SqlParameter[] para ={                   
                 new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
                new System.Data.SqlClient.SqlParameter("@levels", jch["levels"].ToString()),
                 new System.Data.SqlClient.SqlParameter("@industry", jch["industry"]!=null?jch["industry"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@state", jch["state"]!=null?jch["state"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@scale", jch["scale"]!=null?jch["scale"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@address", jch["address"]!=null?jch["address"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@main_business", jch["main_business"]!=null?jch["main_business"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@equipment", jch["equipment"]!=null?jch["equipment"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@annual_turnover", jch["annual_turnover"]!=null?jch["annual_turnover"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@deliver", jch["deliver"]!=null? jch["deliver"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@payment",jch["payment"]!=null?jch["payment"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@concession", jch["concession"]!=null?jch["concession"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@concession_model", jch["concession_model"]!=null?jch["concession_model"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("infobigdatainsert".Equals(operate))
            {
                // Timestamp suffix for the display number, taken from the server's local clock. It
                // holds a two-digit year, month, day, 24-hour hour, minute, second and one digit
                // of tenths of a second, 13 characters in all. It is captured once, so the stored
                // value and the returned text share it.
                string timeh = System.DateTime.Now.ToString("yyMMddHHmmssf");
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                string sql = @"INSERT INTO dbo.crm_bigcustomer_info
	            (uuid_show,name,enterprise_id,start_date,oper_name,reg_no,credit_no,levels,industry,state,scale ,manager,manager_name ,organization,organization_name,address,poi_cur,createuser ) VALUES 
	            (@uuid_show,@name,@enterprise_id,@start_date,@oper_name,@reg_no,@credit_no,@levels,@industry,@state,@scale ,@manager,@manager_name ,@organization,@organization_name,@address,@poi_cur,@createuser)";

                // uuid_show is the first two characters of organization_name, a dash, levels, a
                // dash, the literal 大客户, a dash and the timestamp; organization_name "XY…" with
                // levels "A" gives "XY-A-大客户-" followed by the 13 digits. organization_name needs
                // at least two characters, or Substring throws ArgumentOutOfRangeException. A
                // missing levels leaves an empty segment ("XY--大客户-…") while @levels itself
                // becomes NULL. name and enterprise_id are required.
                System.Data.SqlClient.SqlParameter[] para ={
                new System.Data.SqlClient.SqlParameter("@uuid_show", jch["organization_name"].ToString().Substring(0,2)+"-"+ jch["levels"]?.ToString()+"-大客户"+"-"+timeh),
                new System.Data.SqlClient.SqlParameter("@name", jch["name"].ToString()),
new System.Data.SqlClient.SqlParameter("@enterprise_id",jch["enterprise_id"].ToString()),
                new System.Data.SqlClient.SqlParameter("@start_date", jch["start_date"]!=null?jch["start_date"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@oper_name", jch["oper_name"]!=null? jch["oper_name"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@reg_no", jch["reg_no"]!=null?jch["reg_no"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@credit_no",jch["credit_no"]!=null? jch["credit_no"].ToString():(object)DBNull.Value),
                  new System.Data.SqlClient.SqlParameter("@levels", jch["levels"]!=null?jch["levels"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@industry", jch["industry"]!=null?jch["industry"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@state",jch["state"]!=null?jch["state"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@scale",jch["scale"]!=null? jch["scale"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@manager", jch["manager"]!=null?jch["manager"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@manager_name",jch["manager_name"]!=null? jch["manager_name"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@organization", jch["organization"]!=null?jch["organization"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@organization_name", jch["organization_name"]!=null?jch["organization_name"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@address", jch["address"]!=null?jch["address"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@poi_cur", jch["poi_cur"]!=null? jch["poi_cur"].ToString():(object)DBNull.Value),
                new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)};

                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    // On success the generated uuid_show is appended straight after "OK", with no
                    // separator, so a caller checks that the result starts with "OK" and drops
                    // those two characters to get the number. The value is rebuilt from the same
                    // JSON and the same timeh, so it matches the stored one.
                    return "OK"+jch["organization_name"].ToString().Substring(0,2)+"-"+ jch["levels"]?.ToString()+"-大客户"+"-"+timeh ;
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("detailedRadarsFormadd".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // group_uuid comes from the JSON here rather than from key, as it does in the
                // other detail inserts. An absent group_uuid inserts NULL, which the group-based
                // radar delete cannot select, because NULL never equals a parameter.
                string sql = @"INSERT INTO dbo.crm_bigcustomer_infodetail_radars
	            (FCustomerID ,group_uuid,name2,context,createuser) VALUES 
	            (@FCustomerID,@group_uuid,@name2,@context,@createuser)";

                System.Data.SqlClient.SqlParameter[] para ={                   
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
                 new System.Data.SqlClient.SqlParameter("@group_uuid",  jch["group_uuid"]!=null?jch["group_uuid"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@name2", jch["name2"]!=null?jch["name2"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@context", jch["context"]!=null? jch["context"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("detailedform1saveadd".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // The JSON property models feeds the column model, and key becomes group_uuid.
                // industry and models may both be absent and then store NULL.
                string sql = @"INSERT INTO dbo.crm_bigcustomer_infodetail
	            (FCustomerID ,group_uuid,industry,model,createuser) VALUES 
	            (@FCustomerID,@group_uuid,@industry,@model,@createuser)";

                System.Data.SqlClient.SqlParameter[] para ={                   
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
new System.Data.SqlClient.SqlParameter("@group_uuid",  key),
                 new System.Data.SqlClient.SqlParameter("@industry",  jch["industry"]!=null?jch["industry"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@model", jch["models"]!=null? jch["models"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("teamform1saveadd".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Inserts a team experience row for the customer, and key is not used. Later edits
                // locate the row by its uuid, which teamform1saveupdate reads from the JSON.
                string sql = @"INSERT INTO dbo.crm_BigCustomer_WOT_Experience
	            (FCustomerID ,MainSystem,TeamHonor,Appraise,createuser) VALUES 
	            (@FCustomerID,@MainSystem,@TeamHonor,@Appraise,@createuser)";

                System.Data.SqlClient.SqlParameter[] para ={                   
                new System.Data.SqlClient.SqlParameter("@FCustomerID", FBigCustomerID),
                 new System.Data.SqlClient.SqlParameter("@MainSystem",  jch["MainSystem"]!=null?jch["MainSystem"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@TeamHonor",  jch["TeamHonor"]!=null?jch["TeamHonor"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@Appraise",  jch["Appraise"]!=null?jch["Appraise"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@createuser",  FUserID)
                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("teamform1saveupdate".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Unlike most edit branches, the target uuid is read from the JSON property uuid
                // rather than from key. An absent uuid binds NULL, the test uuid = NULL is never
                // true, and the branch returns the failure text without changing anything.
                string sql = @"update dbo.crm_BigCustomer_WOT_Experience 
                        set MainSystem=@MainSystem,                           
                            TeamHonor=@TeamHonor,
                            Appraise=@Appraise,
                            updateuser=@updateuser,
                            updatetime=getdate() 
                           where uuid=@uuid ";

                System.Data.SqlClient.SqlParameter[] para ={                 
                 new System.Data.SqlClient.SqlParameter("@MainSystem",  jch["MainSystem"]!=null?jch["MainSystem"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@TeamHonor",  jch["TeamHonor"]!=null?jch["TeamHonor"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@Appraise",  jch["Appraise"]!=null?jch["Appraise"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  jch["uuid"]!=null?jch["uuid"].ToString():(object)DBNull.Value)

                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("detailedform1saveupdate".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Also takes the row uuid from the JSON, and maps the JSON property models onto
                // the column model, as detailedform1saveadd does.
                string sql = @"update dbo.crm_bigcustomer_infodetail 
                        set industry=@industry,                           
                            model=@model,
                            updateuser=@updateuser,
                            updatetime=getdate() 
                           where uuid=@uuid ";

                System.Data.SqlClient.SqlParameter[] para ={                 
                 new System.Data.SqlClient.SqlParameter("@industry",  jch["industry"]!=null?jch["industry"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@model", jch["models"]!=null? jch["models"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  jch["uuid"]!=null?jch["uuid"].ToString():(object)DBNull.Value)

                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("detailedform1delete".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // This delete is driven by the JSON uuid property, so it needs a JSON object in
                // JsonData, whereas most deletes ignore JsonData. An absent uuid matches no row
                // and returns the failure text.
                string sql = @"update dbo.crm_bigcustomer_infodetail 
                        set status=2,    
                            updateuser=@updateuser,
                            updatetime=getdate() 
                           where uuid=@uuid ";

                System.Data.SqlClient.SqlParameter[] para ={                                   
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  jch["uuid"]!=null?jch["uuid"].ToString():(object)DBNull.Value)

                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("teamform1delete".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Identifies the experience row by key, not by the JSON uuid that
                // teamform1saveupdate uses. Callers therefore pass the same row's uuid in a
                // different argument for edit and for delete.
                string sql = @"update dbo.crm_BigCustomer_WOT_Experience 
                        set status=2,    
                            updateuser=@updateuser,
                            updatetime=getdate() 
                           where uuid=@uuid ";

                System.Data.SqlClient.SqlParameter[] para ={                                   
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  key)

                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }
            else if ("detailedRadarsFormupdate".Equals(operate))
            {

                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Edits one radar row whose uuid comes from the JSON. Its group_uuid and
                // FCustomerID stay unchanged, so the row stays in its group.
                string sql = @"update dbo.crm_bigcustomer_infodetail_radars 
                        set context=@context,                           
                            name2=@name2,
                            updateuser=@updateuser,
                            updatetime=getdate() 
                           where uuid=@uuid ";

                System.Data.SqlClient.SqlParameter[] para ={                 
                 new System.Data.SqlClient.SqlParameter("@context",  jch["context"]!=null?jch["context"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@name2",  jch["name2"]!=null?jch["name2"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  jch["uuid"]!=null?jch["uuid"].ToString():(object)DBNull.Value)

                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }

            else if ("infoform2update".Equals(operate))
            {
                JObject jch = (JObject)JsonConvert.DeserializeObject(JsonData);
                // Sets listed, asset and credit on the info row whose uuid is key. updatetime is
                // not in the SET list, so it keeps its previous value, unlike in infoform1update,
                // which stamps getdate().
                string sql = @"update dbo.crm_bigcustomer_info 
                        set listed=@listed,
                            asset=@asset,
                            credit=@credit,
                            updateuser=@updateuser 
                           where uuid=@uuid ";

                System.Data.SqlClient.SqlParameter[] para ={
                 new System.Data.SqlClient.SqlParameter("@listed", jch["listed"]!=null?jch["listed"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@asset", jch["asset"]!=null?jch["asset"].ToString():(object)DBNull.Value),
                 new System.Data.SqlClient.SqlParameter("@credit", jch["credit"]!=null?jch["credit"].ToString():(object)DBNull.Value),
                    new System.Data.SqlClient.SqlParameter("@updateuser",  FUserID),
                    new System.Data.SqlClient.SqlParameter("@uuid",  key)

                    };
                if (sqlHelper.ExecuteNonQuery(sql, para, System.Data.CommandType.Text) > 0)
                {
                    return "OK";
                }
                else
                {
                    return "操作失败";
                }
            }

            // Reached only when operate matches none of the branches, null included. The empty
            // string differs from both "OK" and the failure text, so a caller can tell an unknown
            // operation from a failed one.
            return "";
        }
}
}
