/*
 * Copies a profile's access key pair onto each request before passing it to
 * HttpClient.getResponse, and for the cn-shanghai region also overwrites the request's domain.
 */
using AliYunCore;
using System;

namespace Service
{
    class AliYunClient
    {

        private DefaultProfile profile;

        public AliYunClient(DefaultProfile profile)
        {
            this.profile = profile;
        }

        public string getResponse(Request req)
        {
            // Other regions leave whatever domain the Request already holds.
            if (String.Equals("cn-shanghai", profile.regionId))
            {
                req.domain = "green.cn-shanghai.aliyuncs.com";
            }
            req.accessKeyId = profile.accessKeyId;
            req.accessKeySecret = profile.accessKeySecret;

            return HttpClient.getResponse(req);
        }
    }
}
