// 共用的值转换 (Jalvino.SQ10.Core): 如 "123".TryLong()
global using static Jalvino.SQ10.Core.SISString;
