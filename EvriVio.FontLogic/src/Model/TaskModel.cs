/*
 * Describes the request body for a content check. BizData holds the batch type, the scenes and an
 * array of tasks; each task is an ImageTask with a url or a TextTask with content, plus the client
 * info, data id and time that they share. The data contract serializer writes members by Order
 * within each class, with base members before derived ones.
 */
using System;
using System.Runtime.Serialization;

namespace Model
{
    [DataContract]
    class BizData
    {
        // 批次类型（existenceCheck：存量文字素材的权属登记, addCheck：增量文字素材的权属登记）
        [DataMember(Order = 0, IsRequired = false, EmitDefaultValue = false)]
        public string bizType { get; set; }
        // 需要检测的场景列表(必填):ad/pad/pitch/sticker/ppt/docs/film …..
        [DataMember(Order = 1, IsRequired = true)]
        public string[] scenes { get; set; }
        // 需要检测的数据列表（每次上限值一般为200条）
        [DataMember(Order = 2, IsRequired = true)]
        public Task[] tasks { get; set; }
        public BizData() { }
        public BizData(string bizType, string[] scenes, Task[] tasks)
        {
            this.bizType = bizType;
            this.scenes = scenes;
            this.tasks = tasks;
        }
    }

    /// <summary>
    /// Members marked EmitDefaultValue false are left out when they are null or zero, so a time of
    /// 0 is not written.
    /// </summary>
    [DataContract]
    [KnownType("KnownTypes")]
    class Task
    {
        // 待检测文件数据标识符
        [DataMember(Order = 0, IsRequired = false, EmitDefaultValue = false)]
        public ClientInfo clientInfo { get; set; }
        // 待检测文件数据标识符（每个dataId需唯一，若在传入的taskId相同时则更新该条数据）
        [DataMember(Order = 1, IsRequired = false, EmitDefaultValue = false)]
        public string dataId { get; set; }
        // 时间(firstFounduseTime、lastuseTime)
        [DataMember(Order = 2, IsRequired = false, EmitDefaultValue = false)]
        public long time { get; set; }
        public Task() { }
        public Task(ClientInfo clientInfo, string dataId, long time)
        {
            this.clientInfo = clientInfo;
            this.dataId = dataId;
            this.time = time;
        }

        /// <summary>
        /// Named by the KnownType attribute, this lets a Task-typed slot hold an ImageTask or a
        /// TextTask and be read back as that subclass.
        /// </summary>
        private static Type[] KnownTypes()
        {
            return new Type[] { typeof(ImageTask), typeof(TextTask)};
        }
    }

    // 待检测文件的信息（图片）
    [DataContract]
    class ImageTask : Task
    {
        // 待检测文字文件对应的url
        [DataMember(Order = 0, IsRequired = true)]
        public string url { get; set; }
        /// <summary>
        /// The data contract serializer does not run constructors when it reads, so having no
        /// parameterless constructor here does not block deserialization.
        /// </summary>
        public ImageTask(string url)
        {
            this.url = url;
        }
    }

    // 待检测文件的信息（文字）
    [DataContract]
    class TextTask : Task
    {
        // 待检测内容
        [DataMember(Order = 0, IsRequired = true)]
        public string content { get; set; }
        public TextTask(string content)
        {
            this.content = content;
        }
    }
}
