/*
 * Models a keyword record; only its object name is set here.
 */
using SQLite;

namespace SeltaVo.Model
{
    public class MKeyword : SObject
    {
        public MKeyword()
        {
            SObjName = "keyword__v";
        }
    }
}
