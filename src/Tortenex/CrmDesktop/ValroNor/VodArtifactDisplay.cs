namespace Tortenex.CrmDesktop.ValroNor
{
}
