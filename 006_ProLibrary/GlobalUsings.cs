global using SISString = Jalvino.SQ10.Core.SISString;
global using SIIniFile = PubElecApi.SIIniFile;
global using AESHelper = Jalvino.SQ10.Core.AesSecurity;
