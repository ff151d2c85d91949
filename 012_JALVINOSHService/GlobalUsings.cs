// Shared helpers written once in 011 (Jalvino.SQ10.Core): SIString, and SIConverter, its other name here.
global using SIString = Jalvino.SQ10.Core.SIString;
global using SIConverter = Jalvino.SQ10.Core.SIString;
global using static Jalvino.SQ10.Core.SISString;
// The cloud-member reply types shared with 007 (PubConsole), written once in 011.
global using ReVipDTOBase = PubConsole.YunVip.ReVipDTOBase;
global using ReVipInfoDTO = PubConsole.YunVip.ReVipInfoDTO;
