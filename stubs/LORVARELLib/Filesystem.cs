// Replaces the maker's library (com.beltelor.LORVARELLib): data caches in folders on disk.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Filesystem {
  public class FilesystemDataCache {
    /// <summary>None when the folder can't be made.</summary>
    public static readonly LazyVal<Option<FilesystemDataCache>>
      persistent = F.lazy(() => at(Application.persistentDataPath).value),
      temporary = F.lazy(() => at(Application.temporaryCachePath).value);

    public readonly PathStr root;
    FilesystemDataCache(PathStr root) { this.root = root; }

    static Try<FilesystemDataCache> at(string dir) => new Try<FilesystemDataCache>(() => {
      Directory.CreateDirectory(dir);
      return new FilesystemDataCache(new PathStr(dir));
    });

    public Try<FilesystemDataCache> scoped(string name) => at(Path.Combine(root, name));
    public Try<IEnumerable<PathStr>> files =>
      new Try<IEnumerable<PathStr>>(() => Directory.GetFiles(root).Select(f => new PathStr(f)).ToArray());
    public FileCachedBlob fileBlobFor(string name) => new FileCachedBlob(new PathStr(Path.Combine(root, name)));
  }

  public class FileCachedBlob {
    public readonly PathStr path;
    public FileCachedBlob(PathStr path) { this.path = path; }

    public bool cached => File.Exists(path);
    /// <summary>None when nothing is cached, else the outcome of reading the file.</summary>
    public Option<Try<byte[]>> read() =>
      cached ? new Try<byte[]>(() => File.ReadAllBytes(path)).some() : Option<Try<byte[]>>.None;
    public Try<Unit> store(byte[] bytes) => new Try<Unit>(() => {
      File.WriteAllBytes(path, bytes);
      return default;
    });
  }
}
