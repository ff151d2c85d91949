namespace JALVINO.SH.Service.DTO
{
}
