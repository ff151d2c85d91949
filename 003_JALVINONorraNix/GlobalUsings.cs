global using SIString = Jalvino.SQ10.Core.SIString;
