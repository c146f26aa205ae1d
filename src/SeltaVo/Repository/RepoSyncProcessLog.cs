namespace SeltaVo.Repository
{
    public static class RepoSyncProcessLog
    {
        /// <summary>
        /// Suffix that turns an object name into the alias of its joined table in local queries
        /// (address__v -> address__v__l).
        /// </summary>
        public const string LOCAL_OBJECT_SUFFIX = "__l";
    }
}
