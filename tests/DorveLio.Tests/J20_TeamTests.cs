/*
 * Tests team membership for a customer and its contacts and lead. It covers adding members with
 * optional cascades, listing teams with names, powers and role labels, and granting rights. It
 * also covers removing members, where one path only marks rows banned and another deletes them,
 * and the rights rules on who may change a team. The customer team listing shows added members
 * with FPower 1 and the owner with 999.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace DorveLio.Tests
{
    public class J20_TeamTests : CustomerRecordsTest
    {
        [Fact]
        public void OwnerManagesTheTeamOfACustomerAndItsContactsAndLead()
        {
            int c = NewCustomer("客户甲", Owner), k = NewContact(c, "李四", Owner), l = NewLead("王五", "客户甲", Owner);
            Sql("update crm_Customer set FSaleLead=@p0", l);
            // Other and Third are added with power 1, and the two "true" flags carry them to the
            // contact and the linked lead as well.
            var added = Soap.AddCustomerTeamMember(Other + "," + Third, Owner, c, 1, "true", 0, "true", 0);
            Assert.Equal(new Dictionary<string, string> { ["添加客户团队成员"] = "1", ["添加联系人团队成员"] = "操作成功", ["添加销售线索团队成员"] = "操作成功" }, added);

            var team = Soap.QueryCustomerTeam(c);
            // Three rows: the two added members plus the owner, who is listed last with power 999.
            Assert.Equal(3, Count(team));
            var rows = team.Tables[1].Rows;
            Assert.Equal(new[] { "销售二:1", "销售三:1", "销售一:999" }, Array.ConvertAll(new[] { 0, 1, 2 }, i => rows[i]["FName"] + ":" + rows[i]["FPower"]));
            // The contact copy of the membership has power 0, not the customer's 1; it comes from
            // a separate argument.
            Assert.Equal(0, (int)Json(Api.QueryContactTeam(k.ToString()))["Result"]["Table"][0]["FPower"]);
            Assert.Equal(3, Soap.QuerySaleLeadTeam(l).Tables[1].Rows.Count);
            Sql("insert into crm_SaleLeadTeam(FID,FUserID,FPower,FPlantArea,FBan) values(@p0,0,0,N'一厂',0)", l);
            Assert.Contains("管理员,一厂", Rows(Soap.QuerySaleLeadTeam(l).Tables[1], "FRoleName", "FPlantArea"));   // the owner's row from the lead's team
            // The "add" grant raises Other's power on the contact from 0 to 1, as the next query
            // shows.
            Assert.Equal("操作成功", (string)Json(Api.GiveTeamMeberJurisdiction(Other.ToString(), k.ToString(), "add", 54))["Result"]);
            Assert.Equal(1, (int)Json(Api.QueryTeamMember(k, 54))["Result"]["Table"][0]["FPower"]);
            Assert.Equal(new[] { "销售负责人", "技术支持", "商务助理" }, Col(Soap.GetTeamRoleData(), "name"));
            Sql("update crm_CustomerTeam set FTeamRole=2 where FUserID=@p0", Other);
            // FTeamRole 2 resolves to 技术支持, the second label GetTeamRoleData returns.
            Assert.Equal("技术支持", (string)Json(Api.GetOneTeamMember("53", c.ToString(), Other.ToString()))["Result"][0]["FRoleName"]);

            // This Soap removal keeps Third's rows in the customer and contact team tables and
            // marks them FBan; the later Api removal deletes Other's customer team row instead.
            Assert.Equal("操作成功", Soap.RemoveCustomerTeamMember(c, Third.ToString(), Owner, "true", "false"));
            Assert.Equal(new object[] { true, true }, Sql("select (select FBan from crm_CustomerTeam where FUserID=@p0),(select FBan from crm_CustContactTeam where FUserID=@p0)", Third).Rows[0].ItemArray);
            Assert.Contains("客户团队成员：操作成功，联系人团队成员：操作成功，销售线索团队成员：操作成功", (string)Json(Api.RemoveCustomerTeamMember(c.ToString(), Other.ToString(), Owner, "true", "true"))["Result"]);
            Assert.Equal(0, Convert.ToInt32(Cell("select count(1) from crm_CustomerTeam where FUserID=@p0", Other)));
        }

        [Fact]
        public void MiniProgramRemovesTeamMembersOnlyForHoldersButACustomersOwnRemovalReachesItsContacts()
        {
            // k2 hangs on customer 0 and belongs to Third; the update below also gives k1 to
            // Third. Other then gets power-0 rows on the customer, both contacts and the lead:
            // four rows in all.
            int c = NewCustomer("客户甲", Owner), k1 = NewContact(c, "李四", Owner), k2 = NewContact(0, "赵六", Third), l = NewLead("王五", "客户甲", Owner);
            Sql(@"update crm_CustContact set FToUser=@p1 where FEntryID=@p2
                insert into crm_CustomerTeam(FID,FUserID,FPower,FBan) values(@p3,@p0,0,0)
                insert into crm_CustContactTeam(FID,FUserID,FPower,FBan) values(@p2,@p0,0,0),(@p4,@p0,0,0)
                insert into crm_SaleLeadTeam(FID,FUserID,FPower,FBan) values(@p5,@p0,0,0)", Other, Third, k1, c, k2, l);
            string Result(string answer) => (string)Json(answer)["Result"];
            // None of these callers owns the record it touches, and Owner no longer owns either
            // contact, so every call is refused.
            Assert.Equal("您无相关权限", Result(Api.RemoveCustomerTeamMember(c.ToString(), Other.ToString(), Third, "false", "false")));
            Assert.Equal("无操作权限", Result(Api.RemoveContactTeamMember(k1 + "," + k2, Other.ToString(), Owner, true)));
            Assert.Equal("您无相关权限", Result(Api.RemoveSaleLeadTeamMember(l, Other.ToString(), Third, true)));
            Assert.Equal("您无相关权限", Result(Api.AddSaleLeadTeamMember(Third.ToString(), Third, l, 1, true)));
            // The refused calls removed nothing; all four rows are still present.
            Assert.Equal("4", Convert.ToString(Cell("select (select count(1) from crm_CustomerTeam)+(select count(1) from crm_CustContactTeam)+(select count(1) from crm_SaleLeadTeam)")));

            // Owner removes Other from the customer with the contact flag set, and this reaches k1
            // even though Third now owns it. The text ends with a comma and has no lead part
            // because the lead flag is false.
            Assert.Equal("客户团队成员：操作成功，联系人团队成员：操作成功，", Result(Api.RemoveCustomerTeamMember(c.ToString(), Other.ToString(), Owner, "true", "false")));
            Assert.Equal("0", Convert.ToString(Cell("select count(1) from crm_CustContactTeam where FID=@p0", k1)));
        }

        [Fact]
        public void OnlyOwnerAndEditingMembersMayChangeTheTeam()
        {
            int k = NewContact(0, "李四", Owner);
            // Owner lists himself among the new members, but only Other's row is stored.
            Assert.Equal("操作成功", Soap.AddContactTeamMember(Owner + "," + Other, Owner, k.ToString(), 0, true));
            // Adding Other again with power 1 neither duplicates the row nor raises its power,
            // which stays 0.
            Assert.Equal("操作成功", (string)Json(Api.AddContactTeamMember(Other.ToString(), Owner, k.ToString(), 1, true))["Result"]);
            var members = Sql("select FUserID,FPower from crm_CustContactTeam");
            Assert.Equal(1, members.Rows.Count);
            Assert.Equal(new object[] { Other, 0 }, members.Rows[0].ItemArray);
            // With power 0, Other may not add members.
            Assert.Equal("无此数据的操作权限！", Soap.AddContactTeamMember(Third.ToString(), Other, k.ToString(), 0, true));
            Assert.Equal("无操作权限", (string)Json(Api.RemoveContactTeamMember(k.ToString(), Owner.ToString(), Other, true))["Result"]);
            // Once Other's power is 1, the same add and a removal succeed.
            Sql("update crm_CustContactTeam set FPower=1");
            Assert.Equal("操作成功", Soap.AddContactTeamMember(Third.ToString(), Other, k.ToString(), 0, true));
            Assert.Equal("操作成功", Soap.RemoveContactTeamMember(k.ToString(), Third.ToString(), Other, true));
            // Semicolon-separated ids are rejected as 参数异常.
            Assert.Equal("参数异常", Soap.AddContactTeamMember("3;4", Owner, k.ToString(), 0, true));
        }
    }
}
