/*
 * Declares CLM configuration reads. These cover feature switches, the describe metadata, type and
 * field definitions of presentations, key message describe data, display labels, language picklist
 * entries, and permission and data-presence checks.
 */
using System;
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Service
{
    public interface IClmConfigService
    {
        bool IsClmDocumentModelEnabled();

        DescribeObjectResult GetPresentationDescribe();
        Type GetPresentationType();
        string GetPresentationObjectName();
        Field GetPresentationFieldDefn(string fieldName);
        string GetPresentationStatusLabel(string statusValue);
        /// <summary>
        /// Takes a fallback label alongside the plural lookup.
        /// </summary>
        string GetPresentationLabelPlural(string fallbackLabel);
        DescribeObjectResult GetKeyMessageDescribe();
        string GetKeyMessageDescriptionFieldName();
        string ProductLabel { get; }
        string LanguageLabel { get; }
        string DescriptionLabel { get; }
        string KeywordsLabel { get; }
        string NameLabel { get; }

        bool IsClmDocMultiProductEnabled();
        bool HasReadPermissions();
        bool DoesPresentationTableExistAndHaveData();
        bool IsObjectClmRelated(string objectName);

        List<MPicklistEntry> GetClmLanguagePicklistEntries();

        bool IsPresentationTraining(string presId);

        bool IsWebsitePresentationsEnabled();
    }
}
