/*
 * Sends one piece of text to the text-scan endpoint for the antispam scene and returns the
 * suggestion from the first result. It builds a client from a fixed profile, wraps a single
 * TextTask with a fresh GUID as its dataId in BizData, and attaches client info as a query
 * parameter. It then deserializes the reply into AliYunGreenResult.
 */
using AliYunCore;
using Model;
using Newtonsoft.Json;
using Service;
using System;
using System.Linq;

namespace greenTextCsharpSdk {
    public class TextScan
    {
        public static AliYunSuggestion TextVerification(string inputText) {
            DefaultProfile profile = new DefaultProfile("cn-shanghai", "YOUR_ACCESS_KEY_ID", "YOUR_ACCESS_KEY_SECRET");
            AliYunClient client = new AliYunClient(profile);
            ClientInfo clientInfo = new ClientInfo();
            clientInfo.ip = "127.0.0.1";
            Task task1 = new TextTask(inputText);
            task1.dataId = System.Guid.NewGuid().ToString();
            task1.time = DateTime.Now.Millisecond;

            BizData textScanData = new BizData(
                    "Text", new string[] { "antispam" },
                    new Task[] { task1 });

            //根据不同类型需求切换Servlet名称
            String TEXT_SCAN_SERVLET = "/green/text/scan";

            Request textScanRequest = new Request(textScanData, TEXT_SCAN_SERVLET);
            // The client info is serialized as a JSON object nested under a clientInfo key.
            textScanRequest.addQueryParameter(
                    "clientInfo", JsonConvert.SerializeObject(new { clientInfo = clientInfo }
                    )
            );
            //调用服务端接口，获得返回的信息
            String textScanResponseStr = client.getResponse(textScanRequest);
            
            //string 转 json
            AliYunGreenResult result = JsonConvert.DeserializeObject<AliYunGreenResult>(textScanResponseStr);

            // A reply missing any level down to the first Result yields default(AliYunSuggestion)
            // instead of throwing.
            if (result == null || result.Data == null || !result.Data.Any()
                    || result.Data[0].Results == null || !result.Data[0].Results.Any())
            {
                return default(AliYunSuggestion);
            }
            return result.Data[0].Results[0].Suggestion;
        }
    }
}
