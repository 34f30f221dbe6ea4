/*
 * Represents one node of a tree: an ID, a name, its parent's ID and a list of child nodes of the
 * same type.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorveLio.BLL
{
    public class Tree
    {
        public int FID { get; set; }
        public string FName { get; set; }
        public int FParentID { get; set; }
        public List<Tree> Children { get; set; } //属性方法直接生成名为Children，可获取或设置的属性
        public string ShowTitle { get; set; }//easyui扩展属性
        public int FCompanyID { get; set; }//单位编号
    }

}
