global using SISString = Jalvino.SQ10.Core.SISString;
global using static Jalvino.SQ10.Core.SISString;
global using SIIniFile = PubElecApi.SIIniFile;
global using MU = ProLibraryAES.MU;
