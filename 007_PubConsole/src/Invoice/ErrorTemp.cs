/*
 * Turns a service result code into a Chinese message for display. ErrorMsg starts from the
 * unknown-error text and replaces it only when the code is non-blank and matches one case exactly.
 * The class keeps no state, so every instance gives the same answers.
 */
namespace PubConsole.Invoice
{
    public class ErrorTemp
    {
        /// <summary>
        /// For example, "0201" returns the parameter-error text, while "0201 " with a trailing
        /// space, or an unlisted code such as "9999", returns 未知错误！. This is because string switch
        /// cases compare the whole value, case-sensitively.
        /// </summary>
        public string ErrorMsg(string code)
        {
            string Msg = "未知错误！";
            // Null, empty and all-whitespace codes skip the lookup and keep the default, so
            // callers never get null back.
            if (!string.IsNullOrWhiteSpace(code))
            {
                //https://open-api.nuonuo.com/open-web/#/apiCenter/error-code
                switch (code)
                {
                    // E0000 maps to a success text, so a mapped message does not by itself mean
                    // the call failed.
                    case "E0000":
                        Msg = "同步成功"; break;
                    case "0200":
                        // Several messages embed a tab between the cause and the advice, and a
                        // single-line display shows that tab as a gap.
                        Msg = "API签名异常\t服务异常，请联系诺诺开放平台管理员"; break;
                    case "0201":
                        Msg = "必填项输入参数空或输入参数格式有误或API授权异常或客户端传输格式与解析格式描述不相符"; break;
                    case "0202":
                        Msg = "API计费异常\t服务异常，请联系诺诺开放平台管理员"; break;
                    case "0203":
                        Msg = "API处理异常\t服务异常，请联系诺诺开放平台管理员"; break;
                    case "040102":
                        Msg = "API服务异常，请稍后重试\t服务异常，请联系诺诺开放平台管理员"; break;
                    case "05":
                        Msg = "请求编码异常，URLDecoder解码异常"; break;
                    case "0701":
                        Msg = "解密异常，请检查appKey是否填写正确 "; break;
                    case "070101":
                        Msg = "密钥空，请检查appKey是否填写正确 获取app密钥失败或appkey无效\t请检查appKey是否填写正确 "; break;
                    case "070102":
                        Msg = "密钥长度不够，请确认appSecret填写正确"; break;
                    case "070103":
                        Msg = "无法识别加密算法，请确认消息头signMethod值是否正确，目前仅支持AES"; break;
                    case "070201":
                        Msg = "超出API日流量限额，API当日免费调用次数超出限制，请联系诺诺开放平台运营增加调用次数（免费API"; break;
                    case "070204":
                        Msg = "当前接口无剩余流量，请前往应用概况页面增加接口调用量\tAPI剩余调用次数已用完，请自行在平台上购买（收费API）"; break;
                    case "070301":
                        Msg = "accessToken不匹配/或appKey不匹配\t请检查accessToken，appKey是否填写正确及匹配"; break;
                    case "070302":
                        Msg = "APP未申请该资源或请联系服务商开通API权限或调整API使用期限/调整API日流量限额/调整API日流量限额"; break;
                    case "0704":
                        Msg = "解压异常,请确认是否使用GZIP压缩及压缩、数据加密和URL编码顺序是否正确  压缩方式无法识别/消息头compress字段是否填写正确，目前仅支持GZIP"; break;
                    case "070401":
                        Msg = "调用用户身份不匹配,请检查商户税号taxnum和token是否匹配"; break;
                    case "070501":
                        Msg = "请求的API不存在,请检查API编码是否填写正确，再次重试"; break;
                    case "070601":
                        Msg = "密钥获取失败,请检查appKey是否填写正确 签名不匹配\t请使用诺诺官方SDK调用API，尽量保证服务器编码为UTF-8，如果是Windows服务器默认编码为GBK，可以通过SDK中的convertToUtf8方法转换报文体，如body = sdk.convertToUtf8(body);"; break;
                }
            }
            return Msg;
        }
    }
}
