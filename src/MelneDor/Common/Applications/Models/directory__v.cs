/*
 * Directory record with display order, level, a parent reference string and two flags;
 * ChildDirectories starts as an empty list so children can be added without a null check when
 * building a tree.
 */
namespace MelneDor.Common.Applications.Models
{
    using System;
    using System.Collections.Generic;
    using SeltaVo.Model;

    public class directory__v : SObject
    {
        public int display_order__v { get; set; }
        public int level__v { get; set; }
        public String parent_directory__v { get; set; }
        public string external_id__v { get; set; }
        public bool IsSelected { get; set; }
        public bool IsOpen { get; set; }
        public List<directory__v> ChildDirectories = new List<directory__v>();
    }
}
