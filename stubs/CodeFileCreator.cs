// Stand-in for the host's code file creator: keeps the lines of each code file that a generator
// makes and writes the files to disk when the generator flushes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.FlexRayMM.AbstractGenerator.Interfaces;
using torneTec.FlexRayMM.AbstractGenerator.Interfaces.GenInterfaces;

namespace torneTec.FlexRayMM.AbstractGenerator
{
    #region CodeFileCreator

    public class CodeFileCreator : ICodeFileCreator
    {
        private readonly IList<CodeFile> m_CodeFiles = new List<CodeFile>();

        public ICodeFile InstantiateCodeFile(EFileType fileType, string path)
        {
            CodeFile codeFile = new CodeFile(path);
            this.m_CodeFiles.Add(codeFile);
            return codeFile;
        }

        /// <summary>
        /// Writes every open code file, its sections in order, making the folders it needs; a '\'
        /// in a path separates folders. A failed write throws IncompletedCodeGenerationException.
        /// </summary>
        public void FlushCode()
        {
            try
            {
                foreach (CodeFile codeFile in this.m_CodeFiles)
                {
                    string path = Path.GetFullPath(codeFile.Path.Replace('\\', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllLines(path, codeFile.Lines.OrderBy(line => line.Key).Select(line => line.Value));
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new IncompletedCodeGenerationException(e);
            }
        }

        public void DeleteCodeFile(ICodeFile codeFile)
        {
            this.m_CodeFiles.Remove(codeFile as CodeFile);
        }

        private class CodeFile : ICodeFile
        {
            public CodeFile(string path)
            {
                this.Path = path;
                this.Lines = new List<KeyValuePair<ECodeSection, string>>();
            }

            public string Path { get; private set; }

            public IList<KeyValuePair<ECodeSection, string>> Lines { get; private set; }

            public void AddCodeLine(ECodeSection section, string line)
            {
                this.Lines.Add(new KeyValuePair<ECodeSection, string>(section, line));
            }
        }
    }

    #endregion
}
