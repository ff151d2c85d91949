namespace EVMETOR.SH.Trans.Contracts { }
