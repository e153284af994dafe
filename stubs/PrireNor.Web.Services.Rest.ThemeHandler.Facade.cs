// Stand-in for the missing product library PrireNor.Web.Services.Rest.ThemeHandler.Facade: creates,
// updates, publishes and deletes work-portal themes in the metadata (IMetadataManager); publishing
// clears the cached current theme ("THM"/"CurrentTheme") so that api/Theme/Current reads it anew.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Workportal.Themes;
using PrireNor.Cache;
using PrireNor.Web.Services.Rest.ThemeHandler.Model;

namespace PrireNor.Web.Services.Rest.ThemeHandler.Facade
{
    public partial interface IThemeHandlerFacade
    {
        /// <summary>The file uploaded with the current request, as base64.</summary>
        FileResponse GetFileData();

        Theme GetPublishedTheme();

        List<Theme> GetAllThemes();

        void SaveTheme(Theme theme);

        /// <summary>Saves the theme and makes it the only published one.</summary>
        void PublishTheme(Theme theme);

        void DeleteTheme(Guid idTheme);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ThemeHandlerFacade : IThemeHandlerFacade
    {
        private const string CacheRegion = "THM";
        private const string CacheKey = "CurrentTheme";
        private readonly IMetadataManager _metadataManager;
        private readonly object _lock = new object();

        public ThemeHandlerFacade(IMetadataManager metadataManager)
        {
            _metadataManager = metadataManager;
        }

        public FileResponse GetFileData()
        {
            var context = HttpContext.Current;
            if (context == null || context.Request.Files.Count == 0)
            {
                throw new ArgumentException("No file was uploaded.");
            }
            var file = context.Request.Files[0];
            byte[] bytes;
            using (var memory = new MemoryStream())
            {
                file.InputStream.CopyTo(memory);
                bytes = memory.ToArray();
            }
            var contentType = string.IsNullOrEmpty(file.ContentType) ? MimeMapping.GetMimeMapping(file.FileName) : file.ContentType;
            var data = Convert.ToBase64String(bytes);
            return new FileResponse
            {
                FileName = Path.GetFileName(file.FileName),
                ContentType = contentType,
                Size = bytes.LongLength,
                Data = data,
                DataUrl = "data:" + contentType + ";base64," + data
            };
        }

        public Theme GetPublishedTheme()
        {
            return _metadataManager.GetByTag<Theme>("published = 'true'", LoadType.FullLoad).FirstOrDefault();
        }

        public List<Theme> GetAllThemes()
        {
            return _metadataManager.GetAll<Theme>();
        }

        private static void ClearCurrentTheme()
        {
            CCacheManager.GlobalCache.Remove(CacheRegion, CacheKey);
        }

        public void SaveTheme(Theme theme)
        {
            if (theme == null) throw new ArgumentNullException(nameof(theme));
            lock (_lock)
            {
                if (!theme.Id.HasValue || theme.Id == Guid.Empty)
                {
                    theme.Id = Guid.NewGuid();
                }
                var stored = _metadataManager.GetById<Theme>(theme.Id.Value);
                // Saving keeps the published flag as it is; PublishTheme changes it.
                theme.Published = stored?.Published ?? false;
                _metadataManager.SaveWithOperationalChangeSet(theme);
                if (theme.Published)
                {
                    ClearCurrentTheme();
                }
            }
        }

        public void PublishTheme(Theme theme)
        {
            if (theme == null) throw new ArgumentNullException(nameof(theme));
            lock (_lock)
            {
                if (!theme.Id.HasValue || theme.Id == Guid.Empty)
                {
                    theme.Id = Guid.NewGuid();
                }
                foreach (var other in _metadataManager.GetAll<Theme>().Where(t => t.Id != theme.Id && t.Published))
                {
                    other.Published = false;
                    _metadataManager.SaveWithOperationalChangeSet(other);
                }
                theme.Published = true;
                _metadataManager.SaveWithOperationalChangeSet(theme);
                ClearCurrentTheme();
            }
        }

        public void DeleteTheme(Guid idTheme)
        {
            lock (_lock)
            {
                var stored = _metadataManager.GetById<Theme>(idTheme);
                if (stored == null)
                {
                    throw new KeyNotFoundException("There is no theme with id " + idTheme);
                }
                Stubs.MetadataStore.Remove(idTheme);
                if (stored.Published)
                {
                    ClearCurrentTheme();
                }
            }
        }
    }
}
