/*
 * Event data that carries the EmailSaveOperation result of a finished email save, fixed at
 * construction.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Email
{
    public class EmailSaveCompletedEventArgs : EventArgs
    {
        public EmailSaveOperation Result { get; }

        public EmailSaveCompletedEventArgs(EmailSaveOperation result)
        {
            Result = result;
        }
    }
}
