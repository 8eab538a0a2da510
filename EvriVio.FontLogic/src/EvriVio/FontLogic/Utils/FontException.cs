/*
 * Defines the exception thrown for font-replacement failures, carrying a title (Header), user text
 * (Message), optional detail (Description) and a code in Source. One constructor turns an
 * E_ReturnValue into fixed Chinese text, and the others take the texts directly.
 */
using System;

namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// Message hides Exception.Message rather than overriding it, so the text set here is seen only
    /// through a FontException-typed reference.
    /// </summary>
    public class FontException : Exception
    {
        /// <summary>
        /// 异常内容
        /// </summary>
        public string Message { get; set; } = "";

        /// <summary>
        /// 异常标题
        /// </summary>
        public string Header { get; set; } = "";

        /// <summary>
        /// 异常详细说明
        /// </summary>
        public string Description { get; set; } = "";

        /// <summary>
        /// 迁移异常
        /// </summary>
        public FontException(E_ReturnValue returnValue)
        {
            // The six document-missing codes all share one header and message; only
            // RV_DonotInteract has different text.
            switch (returnValue)
            {
                case E_ReturnValue.RV_DonotInteract:
                    Header = "未发现支持的软件";
                    Message = "请打开支持的软件后再试。";
                    break;
                case E_ReturnValue.RV_WordNotExist:
                    Header = "未发现文档";
                    Message = "请在支持的软件中新建文档。";
                    break;
                case E_ReturnValue.RV_CorelDrawNotExist:
                    Header = "未发现文档";
                    Message = "请在支持的软件中新建文档。";
                    break;
                case E_ReturnValue.RV_PptNotExist:
                    Header = "未发现文档";
                    Message = "请在支持的软件中新建文档。";
                    break;
                case E_ReturnValue.RV_PhotoShopNotExist:
                    Header = "未发现文档";
                    Message = "请在支持的软件中新建文档。";
                    break;
                case E_ReturnValue.RV_IllustratorNotExist:
                    Header = "未发现文档";
                    Message = "请在支持的软件中新建文档。";
                    break;
                case E_ReturnValue.RV_FeiXiangNotExist:
                    Header = "未发现文档";
                    Message = "请在支持的软件中新建文档。";
                    break;
                
                // Any other code sets only a generic retry header and leaves Message empty.
                default:
                    Header = "换字未成功，请重试";
                    break;
            }
            // The enum name goes into Source, so callers can tell the codes apart even where the
            // texts match.
            Source = returnValue.ToString();
        }

        /// <summary>
        /// 通用异常
        /// </summary>
        public FontException(string header, string msg)
        {
            this.Header = header;
            // The msg argument is stored in Source, not Message, which stays empty.
            this.Source = msg;
        }

        /// <summary>
        /// 通用异常
        /// </summary>
        public FontException(string header, string msg, string description)
        {
            this.Header = header;
            this.Source = msg;
            this.Description = description;
        }
    }

   
}
