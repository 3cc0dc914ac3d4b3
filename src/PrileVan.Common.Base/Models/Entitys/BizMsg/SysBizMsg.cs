using PrileVan.Core.Domain;
using PrileVan.Core.Entity;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys.BizMsg
{
    /// <summary>
    /// 业务消息
    /// </summary>
    [Serializable]
    [Table("erp_sys_biz_msg")]
    public class SysBizMsg : EntityBase
    {
        /// <summary>
        /// 发送人 用户
        /// </summary>
        public long user_id { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime create_time { get; set; }

        /// <summary>
        /// 是否已读
        /// </summary>
        public bool is_read { get; set; }

        /// <summary>
        /// NotMapped, so these rows are not stored in erp_sys_biz_msg. They live in
        /// erp_sys_biz_msg_data, linked by biz_msg_id and ordered by order_index, and must be
        /// loaded and saved on their own.
        /// </summary>
        [NotMapped]
        public List<SysBizMsgData> datas { get; set; }

        /// <summary>
        /// NotMapped as well. Receivers sit in erp_sys_biz_msg_receiver, one row per user_id, where
        /// read_time stays null until that user reads the message.
        /// </summary>
        [NotMapped]
        public List<SysBizMsgReceiver> receivers { get; set; }

    }

    /// <summary>
    /// 业务消息数据
    /// </summary>
    [Serializable]
    [Table("erp_sys_biz_msg_data")]
    public class SysBizMsgData : EntityBase
    {
        /// <summary>
        /// 业务消息ID
        /// </summary>
        public long biz_msg_id { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        public EnumSysBizMsgDataType data_type { get; set; }

        /// <summary>
        /// 数据内容
        /// </summary>
        public string data_content { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime create_time { get; set; }

        /// <summary>
        /// 顺序
        /// </summary>
        public int order_index { get; set; }
    }

    /// <summary>
    /// 业务消息接收者
    /// </summary>
    [Serializable]
    [Table("erp_sys_biz_msg_receiver")]
    public class SysBizMsgReceiver : EntityBase
    {
        /// <summary>
        /// 消息的ID
        /// </summary>
        public long biz_msg_id { get; set; }

        /// <summary>
        /// 接收人 用户ID
        /// </summary>
        public long user_id { get; set; }

        /// <summary>
        /// 消息阅读时间
        /// </summary>
        public DateTime? read_time { get; set; }
    }
}
