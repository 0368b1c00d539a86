/*
 * Tests the file side of package and QC. existeBloco returns the drawing names that have no file
 * in the package's block folder, and CDatabaseQC.copyTo copies a folder tree. Each test gets its
 * own temporary folder, which Dispose deletes with everything in it.
 */
using System;
using System.IO;
using QCImportLib.Database;
using Xunit;

namespace QCImportLib.Tests
{
    public class CBlocosTest : IDisposable
    {
        private string _pasta;

        public CBlocosTest()
        {
            _pasta = CGeradorPacote.criaPasta();
        }

        public void Dispose()
        {
            Directory.Delete(_pasta, true);
        }

        [Fact]
        public void existeBlocoListaDesenhosSemArquivo()
        {
            CPacote pacote = CGeradorPacote.abrePacote(CGeradorPacote.criaZip(_pasta));

            Assert.Empty(pacote.QC.existeBloco("K1", "K1_2D", "", "", 1));
            // The zip holds K1.dwg and K1_2D.dwg, so only FALTA is reported, once although it is
            // named twice; empty names are never reported.
            Assert.Equal(new[] { "FALTA" }, pacote.QC.existeBloco("K1", "FALTA", "FALTA", "", 1));
            pacote.dispose();
        }

        [Fact]
        public void copyToCopiaArvoreDePastas()
        {
            DirectoryInfo origem = Directory.CreateDirectory(Path.Combine(_pasta, "Dados"));
            Directory.CreateDirectory(Path.Combine(origem.FullName, "1", "BLOCOS"));
            File.WriteAllText(Path.Combine(origem.FullName, "lista.txt"), "lista");
            File.WriteAllText(Path.Combine(origem.FullName, "1", "BLOCOS", "K1.dwg"), "K1");

            DirectoryInfo destino = new DirectoryInfo(Path.Combine(_pasta, "BACKUP"));
            CDatabaseQC.copyTo(origem, destino);
            Assert.Equal("lista", File.ReadAllText(Path.Combine(destino.FullName, "lista.txt")));
            Assert.Equal("K1", File.ReadAllText(Path.Combine(destino.FullName, "1", "BLOCOS", "K1.dwg")));

            // Copying a folder onto itself leaves its content as it was: the file and folder "1",
            // so two entries.
            CDatabaseQC.copyTo(origem, new DirectoryInfo(origem.FullName));
            Assert.Equal("lista", File.ReadAllText(Path.Combine(origem.FullName, "lista.txt")));
            Assert.Equal(2, Directory.GetFileSystemEntries(origem.FullName).Length);
        }
    }
}
