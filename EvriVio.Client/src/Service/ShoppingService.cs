/*
 * Passes shopping-cart and font-licensing requests to Proxy, mostly returning the reply as a
 * string or a JsonRoot without parsing it. GetAuthorzationOrderNumber is the exception: it parses
 * the reply, returns the order count and reports a timeout through its ref argument. It never
 * throws and signals failure with the values it returns.
 */
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace EvriVio.Client.Service
{
    public class ShoppingService
    {
        public static JsonRoot AddToShoppingCart(string token, string fids)
        {
            return Proxy.AddToShoppingCart(token, fids);
        }

        public static JsonRoot DeleteFromShoppingCart(string token, string fids)
        {
            return Proxy.DeleteFromShoppingCart(token, fids);
        }

        public static string GetShoppingCartData(string token)
        {
            return Proxy.GetShoppingCartData(token).ToString();
        }

        public static string GetAuthorzationData()
        {
            return Proxy.GetAuthorzationData().ToString();
        }

        public static string GetAuthorzationBrandData(int auth_id)
        {
            return Proxy.GetAuthorzationBrandData(auth_id).ToString();
        }
        public static string GetAuthorzationAllBrandData()
        {
            return Proxy.GetAuthorzationAllBrandData().ToString();
        }

        public static string GetAuthorzationPrice(int brand_id, string fids, string token, string info)
        {
            return Proxy.GetAuthorzationPrice(brand_id, fids, token, info).ToString();
        }

        public static string GetAuthorzationOrder(int brand_id, string fids, string token, string info)
        {
            return Proxy.GetAuthorzationOrder(brand_id, fids, token, info).ToString();
        }

        /// <summary>
        /// Returns the reply's "num" as an integer; timeout is updated only when the reply has
        /// "expire", otherwise the caller's value stays.
        /// </summary>
        public static int GetAuthorzationOrderNumber(string token, ref int timeout)
        {
            string result = "";
            try
            {
                result = Proxy.GetAuthorzationOrderNumber(token).ToString();
                JObject json = JObject.Parse(result);
                if (json["expire"] != null)
                {
                    timeout = Convert.ToInt32(json["expire"]);
                }
                // A missing "num" gives null here, which Convert.ToInt32 turns into 0 without an
                // exception.
                return Convert.ToInt32(json["num"]);
            }
            catch (Exception e)
            {
                // Network errors are dropped silently; other errors are logged with the token and
                // the raw reply, which is still empty if the proxy call itself threw.
                if (!e.GetType().Equals(typeof(System.Net.WebException)))
                {
                    FontLogic.Utils.LoggerHelper.WriteError("获取订单数量信息json错误：" + e.ToString(), "json参数错误", "http错误", ErrorLevel.Crucial,
                                                       Client.Entity.FontPlusUser.GetInstance().Token, result);
                }
                // On any failure timeout becomes -1 and the count 0, so callers can tell a failure
                // from a real zero count by checking timeout.
                timeout = -1;
                return 0;
            }
        }
    }
}
