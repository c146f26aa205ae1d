/*
 * Caches SVG image sources by path, so each path is loaded once and then shared. The cache is
 * first seeded from the public constants on SvgConstants and then grows as new paths are
 * requested. Clear drops it so the next lookup rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Reflection;

namespace SeltaVo.View.Converter
{
    public class SvgImageSourceCache
    {
        static Dictionary<string, SvgImageSource> _cache = null;
        static Object _svgLock = new object();

        public static void Init()
        {
            if (_cache != null)
                return;

            _cache = new Dictionary<string, SvgImageSource>();
            // Literal and not init-only selects const fields and leaves out static readonly ones.
            // Each constant's value serves as both its key and its URI.
            List<FieldInfo> constList = typeof(SvgConstants).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).Where(fInfo => fInfo.IsLiteral && !fInfo.IsInitOnly).ToList();

            lock (_svgLock)
            {
                foreach (var fInfo in constList)
                {
                    string fInfoValue = fInfo.GetValue(null) as string;
                    _cache[fInfoValue] = new SvgImageSource(new Uri(fInfo.GetValue(null) as string));
                }
            }
        }

        public static void Clear()
        {
            _cache = null;
        }

        public static SvgImageSource GetSvgImageSource(string path)
        {
            // Lookups initialize the cache lazily, so callers do not need to call Init first.
            if (_cache == null)
                Init();

            if (_cache.ContainsKey(path))
                return _cache[path];
            try
            {
                lock (_svgLock)
                {
                    // A path that is not a valid absolute URI makes the Uri constructor throw. The
                    // catch then returns null and nothing is cached, so the same path fails again
                    // on the next call.
                    _cache[path] = new SvgImageSource(new Uri(path));
                    return _cache[path];
                }
            }
            catch (Exception)
            {
                return null;
            }

        }
    }
}
