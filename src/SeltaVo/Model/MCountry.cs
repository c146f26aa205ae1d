/*
 * Country record whose one own field, code__sys, starts empty and notifies bindings through
 * SetProperty.
 */
using System;


namespace SeltaVo.Model
{
    public class MCountry : SObject
    {
        public MCountry() : base() { SObjName = "country__v"; }

        private string _code__sys = String.Empty;
        public string code__sys
        {
            get => _code__sys;
            set => SetProperty(ref _code__sys, value);
        }


    }
}
