/*
 * Returns the files stored in an entity attribute as pairs of file name and Base64 content. The
 * attribute is first looked up in the entity metadata. An admin scope for the entity and its
 * surrogate key is opened, and the XPath read, only when the attribute is a file upload by display
 * type or by attribute type. A single record yields one entry and a list yields one entry per
 * item. Any other value, a missing attribute or a non-file attribute yields an empty list.
 */
namespace PrivaTo.Rest.oData.Utils.QueryEntity
{
    using Prirenor.Injection.Attributes;

    using Prirenor.UtilCommon;
    using PrireNor.EntityManager;
    using PrireNor.EntityManager.Entities;
    using PrireNor.PAL;
    using PrireNor.PAL.Util;
    using PrivaTo.Rest.oData.ValueObjects;

    using System;
    using System.Collections.Generic;

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class FilesImagesHandler : IFilesImagesHandler
    {
        /// <summary>
        /// The class is registered as a singleton, so its only field is the injected scope manager
        /// and it keeps no per-call state.
        /// </summary>
        private readonly IScopeManager _scopeManager;

        public FilesImagesHandler(IScopeManager scopeManager)
        {
            _scopeManager = scopeManager;
        }

        public List<FileUploadRecordInfo> GetValueFromXPath(CEntity entity, long processEntitySurrogateKey, string xpath)
        {
            var fileUploadList = new List<FileUploadRecordInfo>();

            var attributeSrc = entity.GetEMAttXPath(xpath);

            bool isFileAttribute = !(attributeSrc is null) && (attributeSrc.DisplayType == Prirenor.BusinessEntities.Forms.RenderType.FILE_UPLOAD || attributeSrc.AttributeType.IsFileUpload);
            if (isFileAttribute)
            {
                // A new admin scope is created on every call, and the value read is whatever that
                // scope holds at the XPath.
                var value = _scopeManager.createAdminScope(entity.GuidEnt, processEntitySurrogateKey).getXPath(xpath);

                if (value is FileUploadRecord fileUploadRecord)
                {
                    AddFileInfoToList(fileUploadList, fileUploadRecord);
                }
                else if (value is PrirenorArrayList multipleUploadList)
                {
                    // Each list item is cast to IFileUploadRecord, so an item of any other type
                    // throws InvalidCastException.
                    foreach (IFileUploadRecord arrayListItem in multipleUploadList)
                    {
                        AddFileInfoToList(fileUploadList, arrayListItem);
                    }
                }

            }
            return fileUploadList;
        }

        private void AddFileInfoToList(List<FileUploadRecordInfo> fileUploadList, IFileUploadRecord fileUploadRecord)
        {
            var fileUploadRecordInfo = new FileUploadRecordInfo();
            fileUploadRecordInfo.FileName = fileUploadRecord.getFileName();
            fileUploadRecordInfo.FileData = GetBase64(fileUploadRecord);
            fileUploadList.Add(fileUploadRecordInfo);
        }

        /// <summary>
        /// A record whose data is null gives an empty string, so the entry still carries its file
        /// name.
        /// </summary>
        private string GetBase64(IFileUploadRecord file)
        {
            if (!(file is null))
            {
                var data = file.getData();
                if (data != null)
                {
                    return SBytesToBase64(data);
                }
                return string.Empty;
            }
            return string.Empty;
        }

        private string SBytesToBase64(sbyte[] sbytes)
        {
            if (sbytes != null)
            {
                // The signed bytes are first converted to a byte array, because
                // Convert.ToBase64String takes byte[].
                return Convert.ToBase64String(UtilCommons.ArrayConvertToByte(sbytes));
            }
            return string.Empty;
        }
    }
}
