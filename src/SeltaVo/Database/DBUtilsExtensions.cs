namespace SeltaVo.Database
{
    /// <summary>DBUtils.Esc called on the name itself (field.Name.Esc()).</summary>
    public static class DBUtilsExtensions
    {
        public static string Esc(this string name) => DBUtils.Esc(name);
    }
}
