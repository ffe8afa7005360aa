using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CSharp;
using MideVia.Classes.Objects;
using MideVia.Classes.Statics;
using Xunit;

namespace MideVia.Tests
{
    public class FileTaskTests
    {
        private static PatchFile Task(PatchFileAction action, string source, params string[] destinations)
        {
            PatchFile file = new PatchFile { Action = action, Source = source };
            file.Destinations.AddRange(destinations);
            return file;
        }

        [Fact]
        public void FileTasksAreAppliedAndRolledBack()
        {
            using (ProductFolder product = new ProductFolder())
            {
                product.Write(product.Root, Path.Combine("app", "a.txt"), "old a");
                product.Write(product.Root, Path.Combine("app", "x.dll"), "old x app");
                product.Write(product.Root, Path.Combine("lib", "deep", "x.dll"), "old x lib");
                product.Write(product.Root, "ren.txt", "ren");
                product.Write(product.Root, "del.txt", "del");

                Common.Patch.Tasks = new Task[]
                {
                    Task(PatchFileAction.FileCreateOrUpdate, product.Write(product.Sources, "a.txt", "new a"), Path.Combine("app", "a.txt")),
                    Task(PatchFileAction.FileCreateOrUpdate, product.Write(product.Sources, "n.txt", "new n"), Path.Combine("app", "n.txt")),
                    Task(PatchFileAction.FileUpdateOnly, product.Write(product.Sources, "u.txt", "new u"), Path.Combine("app", "u.txt")),
                    Task(PatchFileAction.FileCreateOrUpdate, product.Write(product.Sources, "x.dll", "new x"), "*\\x.dll"),
                    new PatchFile { Action = PatchFileAction.FileRename, Source = "ren.txt", NewName = "renamed.txt", Destinations = { "ren.txt" } },
                    Task(PatchFileAction.FileDelete, "del.txt", "del.txt"),
                    new PatchFile { Action = PatchFileAction.FileCreateOrUpdate, Source = product.Write(product.Sources, "c.dll", "common"), IsCommonDLL = true },
                }.ToList();

                foreach (PatchFile file in Common.Patch.Tasks)
                {
                    Common.FileCore.FilePatch(file);
                }

                Assert.Equal("new a", product.Read(Path.Combine("app", "a.txt")));
                Assert.Equal("new n", product.Read(Path.Combine("app", "n.txt")));
                Assert.Null(product.Read(Path.Combine("app", "u.txt")));
                Assert.Equal("new x", product.Read(Path.Combine("app", "x.dll")));
                Assert.Equal("new x", product.Read(Path.Combine("lib", "deep", "x.dll")));
                Assert.Null(product.Read("ren.txt"));
                Assert.Equal("ren", product.Read("renamed.txt"));
                Assert.Null(product.Read("del.txt"));
                Assert.Equal("common", File.ReadAllText(Path.Combine(Common.CommonFolder, "c.dll")));

                product.Rollback();

                Assert.Equal("old a", product.Read(Path.Combine("app", "a.txt")));
                Assert.Null(product.Read(Path.Combine("app", "n.txt")));
                Assert.Equal("old x app", product.Read(Path.Combine("app", "x.dll")));
                Assert.Equal("old x lib", product.Read(Path.Combine("lib", "deep", "x.dll")));
                Assert.Equal("ren", product.Read("ren.txt"));
                Assert.Null(product.Read("renamed.txt"));
                Assert.Equal("del", product.Read("del.txt"));
                Assert.False(File.Exists(Path.Combine(Common.CommonFolder, "c.dll")));
            }
        }

        [Fact]
        public void FolderTasksAreAppliedAndRolledBack()
        {
            using (ProductFolder product = new ProductFolder())
            {
                product.Write(product.Root, Path.Combine("old", "f.txt"), "f");
                product.Write(product.Root, Path.Combine("gone", "sub", "g.txt"), "g");
                product.Write(product.Root, Path.Combine("other", "gone", "h.txt"), "h");
                product.Write(product.Root, Path.Combine("logs", "a.log"), "a");
                product.Write(product.Root, Path.Combine("logs", "keep.log"), "keep");
                product.Write(product.Root, Path.Combine("logs", "sub", "b.log"), "b");
                product.Write(product.Root, Path.Combine("logs2", "c.log"), "c");
                product.Write(product.Root, Path.Combine("cache", "t1", "x"), "x");
                product.Write(product.Root, Path.Combine("cache", "t2", "y"), "y");
                product.Write(product.Root, Path.Combine("cache", "keep", "z"), "z");
                product.Write(Common.CommonFolder, Path.Combine("plug", "p.txt"), "p");
                product.Write(Common.CommonFolder, "other.txt", "o");

                Common.Patch.Tasks = new Task[]
                {
                    Task(PatchFileAction.FolderCreate, "newdir", "newdir"),
                    new PatchFile { Action = PatchFileAction.FolderRename, Source = "old", NewName = "renamed", Destinations = { "old" } },
                    Task(PatchFileAction.FolderDelete, "gone", "*\\gone"),
                    new PatchFile { Action = PatchFileAction.FilesInFolderDelete, Source = "*.log", DeleteFilter = "*.log", ExceptionFilter = "keep.log", IsDeleteRecursive = true, Destinations = { "logs", "logs2" } },
                    new PatchFile { Action = PatchFileAction.FoldersInFolderDelete, Source = "t*", DeleteFilter = "t*", ExceptionFilter = "keep", Destinations = { "cache" } },
                    new PatchFile { Action = PatchFileAction.FolderDelete, Source = "plug", IsCommonDLL = true },
                }.ToList();

                foreach (PatchFile file in Common.Patch.Tasks)
                {
                    Common.FileCore.FilePatch(file);
                }

                Assert.True(Directory.Exists(Path.Combine(product.Root, "newdir")));
                Assert.Equal("f", product.Read(Path.Combine("renamed", "f.txt")));
                Assert.False(Directory.Exists(Path.Combine(product.Root, "old")));
                Assert.False(Directory.Exists(Path.Combine(product.Root, "gone")));
                Assert.False(Directory.Exists(Path.Combine(product.Root, "other", "gone")));
                Assert.Equal(new[] { "keep.log" }, Directory.GetFiles(Path.Combine(product.Root, "logs"), "*", SearchOption.AllDirectories).Select(Path.GetFileName));
                Assert.Null(product.Read(Path.Combine("logs2", "c.log")));
                Assert.Equal(new[] { "keep" }, Directory.GetDirectories(Path.Combine(product.Root, "cache")).Select(Path.GetFileName));
                Assert.False(Directory.Exists(Path.Combine(Common.CommonFolder, "plug")));
                Assert.True(File.Exists(Path.Combine(Common.CommonFolder, "other.txt")));

                product.Rollback();

                Assert.False(Directory.Exists(Path.Combine(product.Root, "newdir")));
                Assert.Equal("f", product.Read(Path.Combine("old", "f.txt")));
                Assert.False(Directory.Exists(Path.Combine(product.Root, "renamed")));
                Assert.Equal("g", product.Read(Path.Combine("gone", "sub", "g.txt")));
                Assert.Equal("h", product.Read(Path.Combine("other", "gone", "h.txt")));
                Assert.Equal("a", product.Read(Path.Combine("logs", "a.log")));
                Assert.Equal("b", product.Read(Path.Combine("logs", "sub", "b.log")));
                Assert.Equal("x", product.Read(Path.Combine("cache", "t1", "x")));
                Assert.Equal("y", product.Read(Path.Combine("cache", "t2", "y")));
                Assert.Equal("c", product.Read(Path.Combine("logs2", "c.log")));
                Assert.Equal("p", File.ReadAllText(Path.Combine(Common.CommonFolder, "plug", "p.txt")));
            }
        }

        [Fact]
        public void VersionMismatchSkipsTheFile()
        {
            using (ProductFolder product = new ProductFolder())
            {
                string installed = typeof(FactAttribute).Assembly.Location;
                string destination = Path.Combine(product.Root, "lib.dll");
                File.Copy(installed, destination);
                string source = product.Write(product.Sources, "lib.dll", "patched");
                string fileVersion = FileVersionInfo.GetVersionInfo(installed).FileVersion;

                Common.FileCore.FilePatch(new PatchFile { Action = PatchFileAction.FileCreateOrUpdate, Source = source, FileVersion = "0.0.0.1", Destinations = { "lib.dll" } });
                Common.FileCore.FilePatch(new PatchFile { Action = PatchFileAction.FileCreateOrUpdate, Source = source, AssemblyVersion = "0.0.0.1", Destinations = { "lib.dll" } });
                Assert.NotEqual("patched", File.ReadAllText(destination));
                Assert.Equal(2, Common.GetLogsInThread().Count(log => log.Contains("does not match expected version")));
                Assert.Empty(Common.PatchExecutions);

                Common.FileCore.FilePatch(new PatchFile { Action = PatchFileAction.FileCreateOrUpdate, Source = source, FileVersion = fileVersion, Destinations = { "lib.dll" } });
                Assert.Equal("patched", File.ReadAllText(destination));

                // A file version with text after the numbers, as Windows' own binaries have
                string described = Path.Combine(product.Root, "described.dll");
                new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = described }, "[assembly: System.Reflection.AssemblyFileVersion(\"11111.2.3.4\")]");
                byte[] bytes = File.ReadAllBytes(described);
                byte[] numbers = Encoding.Unicode.GetBytes("11111.2.3.4");
                int at = Enumerable.Range(0, bytes.Length - numbers.Length).First(i => bytes.Skip(i).Take(numbers.Length).SequenceEqual(numbers));
                Encoding.Unicode.GetBytes("1.2.3.4 (r)").CopyTo(bytes, at);
                File.WriteAllBytes(described, bytes);

                Common.FileCore.FilePatch(new PatchFile { Action = PatchFileAction.FileCreateOrUpdate, Source = source, FileVersion = "1.2.3.4", Destinations = { "described.dll" } });
                Assert.Equal("patched", File.ReadAllText(described));
            }
        }
    }
}
