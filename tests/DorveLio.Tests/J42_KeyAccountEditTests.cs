/*
 * Tests writing key-account cards and their sub-records. channelformsave1 dispatches on an
 * operation name to create, edit, delete or restore a card or a sub-record, and returns OK, an
 * error text, or an empty string for unknown operations. struformsave1 maintains the card's
 * internal structure and team rights. SaveHMIdata_rank and bigCustomeroperate store brand ranks
 * and repair rows. Results are read back through the query methods or direct SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace DorveLio.Tests
{
    public class J42_KeyAccountEditTests : ServiceTest
    {
        /// <summary>
        /// Returns the newest uuid in a table by createtime. The table and filter text are put
        /// straight into the SQL string.
        /// </summary>
        static string Uuid(string table, string where = "1=1") => Convert.ToString(Sql("select top 1 uuid from " + table + " where " + where + " order by createtime desc").Rows[0][0]);

        [Fact]
        public void ManagerCreatesAKeyAccountAndFillsItsForms()
        {
            int user = AddUser("mgr", "经理", "1");
            // An empty id with infobigdatainsert creates a card. The reply is OK followed by the
            // card's display number.
            string made = Soap.channelformsave1(user, "", "{\"name\":\"样例客户集团\",\"enterprise_id\":\"E1\",\"levels\":\"A\",\"manager\":\"" + user + "\",\"manager_name\":\"经理\",\"organization_name\":\"苏州公司\"}", "infobigdatainsert", "");
            Assert.StartsWith("OK苏州-A-大客户-", made);
            string id = Convert.ToString(Sql("select FCustomerID from crm_bigcustomer_info").Rows[0][0]);
            // Substring(2) drops the OK, leaving the display number stored as uuid_show.
            Assert.Equal(made.Substring(2), Rows(Soap.QueryOneBigCustomer(int.Parse(id)).Tables[0], "uuid_show"));

            Assert.Equal("OK", Soap.channelformsave1(user, id, "{\"Visittime\":\"2024-05-01\",\"visitdepart\":\"采购\",\"Visitor\":\"经理\",\"follow\":\"初访\"}", "gjjladd", ""));
            // gjjlalert edits the follow record whose uuid is passed last, turning 初访 into 复访
            // dated 2024-05-02.
            Assert.Equal("OK", Soap.channelformsave1(user, id, "{\"Visittime\":\"2024-05-02\",\"visitdepart\":\"采购\",\"Visitor\":\"经理\",\"follow\":\"复访\"}", "gjjlalert", Uuid("crm_bigcustomer_follow")));
            var follow = Soap.QuerytableSelect(int.Parse(id), "followtable", "", 1, 20, user).Tables[0];
            Assert.Equal("复访,2024-05-02", follow.Rows[0]["follow"] + "," + ((DateTime)follow.Rows[0]["Visittime"]).ToString("yyyy-MM-dd"));

            // A node added under nbryjg at top level 1 is stored one level deeper, level 2, with
            // nbryjg as its panel.
            Assert.Equal("OK", Soap.struformsave1(user, id, "{\"struname\":\"采购部\",\"strudescribe\":\"d\",\"topstruid\":\"nbryjg\",\"topstrulevels\":\"1\",\"topstrutype\":\"0\"}", "add"));
            Assert.Equal("采购部,2,nbryjg", Rows(Soap.Querychannelrecord(int.Parse(id), "struonce", Uuid("crm_bigcustomer_Structure"), user).Tables[0], "name", "levels", "panel"));

            // Three rank rows are sent.
            Assert.Equal("OK", Soap.SaveHMIdata_rank(user, id, "[{\"FBigCustomerID\":\"" + id + "\",\"FBrand\":\"西门子\",\"FProportion\":\"60\",\"FValue\":\"100\",\"FSupplie\":\"代理A\"},"
                + "{\"FBigCustomerID\":\"" + id + "\",\"FBrand\":\"\",\"FProportion\":\"5\",\"FValue\":\"1\",\"FSupplie\":\"x\"},"
                + "{\"FBigCustomerID\":\"" + id + "\",\"FBrand\":\"三菱\",\"FProportion\":\"5\",\"FValue\":\"1\"}]"));
            // Only 西门子 comes back. The empty-brand row and the row without FSupplie are not
            // listed.
            Assert.Equal("TOP1,西门子,60", Rows(Soap.QueryOneBigCustomer_rank(int.Parse(id)).Tables[0], "id_show", "FBrand", "FProportion2"));

            var repair = new Dictionary<string, string> { ["model"] = "M1", ["sn"] = "S1", ["reason"] = "坏", ["solution"] = "换", ["quote"] = "", ["acwp"] = "", ["differerntial"] = "",
                ["afterdate"] = "2024-05-01", ["afterpeople"] = "张三", ["paymentmethod"] = "", ["rma_doa"] = "RMA" };
            // The copy constructor repeats the repair with serial S2, so one call stores two rows.
            Assert.Equal("OK", Soap.bigCustomeroperate(user, id, new List<Dictionary<string, string>> { repair, new Dictionary<string, string>(repair) { ["sn"] = "S2" } }, "uploadfileshwxjl", ""));
            Assert.Equal("S1;S2", Rows(Soap.QuerytableSelect(int.Parse(id), "shwxjltable", "", 1, 20, user).Tables[0], "sn"));
        }

        [Fact]
        public void FormsKeepTheirRulesOnNamesOwnersAndDeletion()
        {
            int user = AddUser("mgr", "经理", "1"), other = AddUser("o", "别人", "1");
            Sql("insert into crm_bigcustomer_info(FCustomerID,uuid,name,manager) values(1,'U1',N'样例客户集团',@p0)", user);
            string node = "{\"struname\":\"采购部\",\"strudescribe\":\"\",\"topstruid\":\"nbryjg\",\"topstrulevels\":\"1\",\"topstrutype\":\"0\"}";
            Assert.Equal("OK", Soap.struformsave1(user, "1", node, "add"));
            // A second node with the same name on the same card is refused with this message.
            Assert.Equal("系统已维护相同的节点名称", Soap.struformsave1(user, "1", node, "add"));
            // Editing by the node's uuid with a new description is allowed even though the name
            // stays the same.
            Assert.Equal("OK", Soap.struformsave1(user, "1", node.Replace("\"strudescribe\":\"\"", "\"strudescribe\":\"新描述\"").Replace("nbryjg", Uuid("crm_bigcustomer_Structure")), "edit"));
            // An unknown structure operation returns an empty string.
            Assert.Equal("", Soap.struformsave1(user, "1", node, "move"));
            // The alertpower3 groups receive 修改 and the selectpower3 groups 查看. Each list is a
            // comma-led string of quoted group ids.
            Assert.Equal("OK", Soap.struformsave1(user, "1", "{\"usercode\":\"" + other + "\",\"username\":\"别人\",\"alertpower3\":\",\\\"g1\\\"\",\"selectpower3\":\",\\\"g2\\\",\\\"g3\\\"\"}", "peopleandpower"));
            Assert.Equal("g1,修改;g2,查看;g3,查看", Rows(Soap.Querychannelbrand(1, "strupeople").Tables[0], "haverole", "powers"));

            // only the manager (or the key-account department) may delete or restore the card
            Assert.Equal("你不是该资料的负责人，无权更改资料状态", Soap.channelformsave1(other, "1", "{}", "biginfodelete", "U1"));
            Assert.Equal("OK", Soap.channelformsave1(user, "1", "{}", "biginfodelete", "U1"));
            // Deletion only marks the card with status 2.
            Assert.Equal("2", Convert.ToString(Sql("select status from crm_bigcustomer_info").Rows[0][0]));
            // Card 2 has the same name and is not deleted. That blocks restoring card 1 and is
            // named by its number No2.
            Sql("insert into crm_bigcustomer_info(FCustomerID,uuid,uuid_show,name,manager_name,organization_name) values(2,'U2','No2',N'样例客户集团',N'另一经理',N'深圳')");
            Assert.StartsWith("该同名资料已存在\n 资料编号:No2", Soap.channelformsave1(user, "1", "{}", "biginfoRecovery", "U1"));

            // sub-records are deleted by marking them (status 2); unknown operations do nothing
            Soap.channelformsave1(user, "1", "{\"product\":\"HMI\",\"model\":\"M1\",\"lastyearcount\":\"10\",\"proportion\":\"20\"}", "infotable1formadd", "");
            Assert.Equal("OK", Soap.channelformsave1(user, "1", "{}", "infotable1formdelete", Uuid("crm_bigcustomer_info_model")));
            // The marked row drops out of the sub-table count.
            Assert.Equal("0", Convert.ToString(Soap.QuerytableSelect(1, "infotable1", "", 1, 20, user).Tables[1].Rows[0][0]));
            Assert.Equal("", Soap.channelformsave1(user, "1", "{}", "nosuchform", ""));
            Assert.Equal("", Soap.bigCustomeroperate(user, "1", new List<Dictionary<string, string>>(), "nosuch", ""));
        }
    }
}
