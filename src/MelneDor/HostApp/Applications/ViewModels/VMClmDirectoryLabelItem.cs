/*
 * Shows a directory's name in place of a presentation label's name, and yields null when no
 * directory is given; the base parameterless constructor runs, so no bolded name exists until
 * Update is called.
 */
using MelneDor.Common.Applications.Models;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class VMClmDirectoryLabelItem : VMClmLabelItem
    {
        private directory__v directory;

        public override string Name
        {
            get { return directory?.name__v; }
        }

        public VMClmDirectoryLabelItem(directory__v directory, bool isPartialShared) 
        {
            this.directory = directory;
            this.IsPartialShared = isPartialShared;
        }
    } 
}
