/*
 * Returns FileUploadRecordInfo records for an xpath within a CEntity, keyed by a process-entity
 * surrogate key.
 */
using PrireNor.EntityManager;
using PrivaTo.Rest.oData.ValueObjects;
using System.Collections.Generic;

namespace PrivaTo.Rest.oData.Utils.QueryEntity
{
    public interface IFilesImagesHandler
    {
        List<FileUploadRecordInfo> GetValueFromXPath(CEntity entity, long processEntitySurrogateKey, string xpath);
    }
}
