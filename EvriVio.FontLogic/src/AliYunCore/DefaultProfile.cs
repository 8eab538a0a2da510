/*
 * Carries a region id, access key id and access key secret as one value; the constructor fills all
 * three, and every property stays publicly settable.
 */
using System;

namespace AliYunCore
{
    class DefaultProfile
    {
        public String regionId { get; set; }
        public String accessKeyId { get; set; }
        public String accessKeySecret { get; set; }

        public DefaultProfile(String regionId, String accessKeyId, String accessKeySecret)
        {
            this.regionId = regionId;
            this.accessKeyId = accessKeyId;
            this.accessKeySecret = accessKeySecret;
        }
    }
}
