/*
 * Shared result types: ApiResult pairs a status Code string with any payload and is a data
 * contract that may carry a DataTable or DataSet. The enums list result codes and bill IDs.
 */
using System;
using System.Runtime.Serialization;

namespace DorveLio.Module
{
    /// <summary>
    /// 接口返回结果：Code = ok / showMessage / error ...，Result = 数据或提示
    /// </summary>
    [DataContract]
    [KnownType(typeof(System.Data.DataTable))]
    [KnownType(typeof(System.Data.DataSet))]
    public class ApiResult
    {
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public object Result { get; set; }
    }

    /// <summary>
    /// 接口返回代码
    /// </summary>
    public enum ApiResultCode
    {
        ok,
        showMessage
    }

    /// <summary>
    /// 单据ID（crm_BillField.FBillID）
    /// </summary>
    public enum EnumBillKey
    {
        /// <summary>
        /// These numbers are the stored bill IDs, so renumbering them breaks lookups.
        /// </summary>
        CRM_Customer = 53,
        CRM_CustContact = 54,
        CRM_SaleLead = 56,
        CRM_SaleLeadSea = 58,
        CRM_CustomerSea = 59
    }
}
