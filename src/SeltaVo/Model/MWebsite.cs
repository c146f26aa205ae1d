/*
 * Models one website__v record holding a single url__v string, assigned through SObject's
 * SetProperty.
 */
using System;
using SeltaVo.Repository;

namespace SeltaVo.Model
{
    // Convert to persist using common save logic
    public class MWebsite : SObject
    {

        public MWebsite()
        {
            SObjName = "website__v";
        }

        private string _url;

        public string url__v
        {
            get { return _url; }
            set { SetProperty(ref _url, value); }
        }

    }
}
