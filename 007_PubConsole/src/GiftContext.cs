/*
 * Picks a gift-certificate calculation strategy from GiftOption.option once at construction, then
 * forwards ReCalcAmt to it with the same option object. GiftOption bundles the usage record, the
 * selected certificates, the amount owed and the option code.
 */
using Newtonsoft.Json;
using PubConsole.Gift;
using System.Collections.Generic;

namespace PubConsole
{
    public class GiftContext
    {
        IStrategy strategy;
        GiftOption _giftOption;
        public GiftContext(GiftOption giftOption)
        {

            _giftOption = giftOption;
            // Codes "1" and "5" share TypeStrategy; "3" and any unlisted code leave strategy
            // unassigned.
            switch (_giftOption.option)
            {
                case "1":
                case "5"://和商品类型有关的
                    strategy = new TypeStrategy();
                    break;
                case "2"://商品
                    strategy = new ItemStrategy();
                    break;
                case "3"://品牌
                    break;
                case "4"://品牌
                    strategy = new BrandStrategy();
                    break;
                default:
                    break;
            }
        }

        public BaseResponse<T> ReCalcAmt<T>()
        {

           return strategy.ReCalcAmt<T>(_giftOption);

        }
    }

    public class GiftOption
    {
        public G_giftuse giftUse { get; set; }
        public List<G_giftInfo> listSelected { get; set; }
        public decimal needPayAmt { get; set; }
        public string option { get; set; }
    }
}
