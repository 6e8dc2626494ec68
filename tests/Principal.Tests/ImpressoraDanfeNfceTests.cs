/*
 * Exercises ImpressoraDanfeNfce.Imprimir, which takes an NFC-e XML and a printer name. One test
 * checks that bad arguments and unsuitable XML are refused. The other asks for an on-screen
 * preview on an 80 mm roll and inspects the window it opens. The Xml helper builds one authorised
 * model-65 document and lets a test switch the model or drop the protocol, so each refusal comes
 * from a single change.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Principal.Tests
{
    public class ImpressoraDanfeNfceTests
    {
        const string Chave = "35261211222333000181650010000001231000001234";

        /// <summary>
        /// Builds an nfeProc with one item, totals, payment and the supplementary QR data, plus a
        /// protNFe with cStat 100 unless protocolo is false. The same Chave appears in the Id, the
        /// QR code and the protocol.
        /// </summary>
        static string Xml(string modelo = "65", bool protocolo = true) =>
            "<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\"><NFe><infNFe Id=\"NFe" + Chave + "\" versao=\"4.00\">" +
            "<ide><mod>" + modelo + "</mod><serie>1</serie><nNF>123</nNF><dhEmi>2026-12-15T10:00:00-03:00</dhEmi><tpEmis>1</tpEmis><tpAmb>2</tpAmb></ide>" +
            "<emit><CNPJ>11222333000181</CNPJ><xNome>Mercado Exemplo</xNome><enderEmit><xLgr>Rua A</xLgr><nro>10</nro><xMun>São Paulo</xMun><UF>SP</UF></enderEmit></emit>" +
            "<det nItem=\"1\"><prod><cProd>7891</cProd><xProd>Arroz 5kg</xProd><qCom>2.0000</qCom><uCom>UN</uCom><vUnCom>25.90</vUnCom><vProd>51.80</vProd></prod></det>" +
            "<total><ICMSTot><vProd>51.80</vProd><vDesc>1.80</vDesc><vNF>50.00</vNF></ICMSTot></total>" +
            "<pag><detPag><tPag>17</tPag><vPag>50.00</vPag></detPag></pag></infNFe>" +
            "<infNFeSupl><qrCode>https://www.homologacao.nfce.fazenda.sp.gov.br/qrcode?p=" + Chave + "|2|2|1|ABC</qrCode><urlChave>https://www.nfce.fazenda.sp.gov.br/consulta</urlChave></infNFeSupl></NFe>" +
            (protocolo ? "<protNFe versao=\"4.00\"><infProt><tpAmb>2</tpAmb><chNFe>" + Chave + "</chNFe><dhRecbto>2026-12-15T10:00:05-03:00</dhRecbto><nProt>135260000000001</nProt><cStat>100</cStat></infProt></protNFe>" : "") +
            "</nfeProc>";

        [Fact]
        public void RecusaArgumentosEXmlInvalidos()
        {
            // A blank printer name is refused, and so are zero copies and a 70 mm roll, while 80
            // mm is accepted in the preview test.
            Assert.Throws<ArgumentException>(() => ImpressoraDanfeNfce.Imprimir(Xml(), " "));
            Assert.Throws<ArgumentOutOfRangeException>(() => ImpressoraDanfeNfce.Imprimir(Xml(), "Bobina", copias: 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => ImpressoraDanfeNfce.Imprimir(Xml(), "Bobina", larguraBobinaMm: 70));
            // The model and protocol checks throw InvalidDataException, and their messages name
            // the problem.
            Assert.Contains("modelo 65", Assert.Throws<InvalidDataException>(() => ImpressoraDanfeNfce.Imprimir(Xml("55"), "Bobina")).Message);
            Assert.Contains("protocolo", Assert.Throws<InvalidDataException>(() => ImpressoraDanfeNfce.Imprimir(Xml(protocolo: false), "Bobina")).Message);
            Assert.Throws<ArgumentException>(() => ImpressoraDanfeNfce.Imprimir(Xml(), "Bobina", viaEstabelecimento: true));
        }

        [Fact]
        public void VisualizaODanfeNaBobinaDe80mm()
        {
            string titulo = null;
            int largura = 0, altura = 0;
            Ui.Executar(() =>
            {
                using (new Dialogos((Action<Form>)(f =>
                {
                    titulo = f.Text;
                    var imagem = f.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<PictureBox>()).Single().Image;
                    largura = imagem.Width;
                    altura = imagem.Height;
                    f.Close();
                })))
                    ImpressoraDanfeNfce.Imprimir(Xml(), "Bobina", visualizar: true, larguraBobinaMm: 80);
            });

            Assert.Equal("Visualizar DANFE NFC-e 123", titulo);
            // 80 mm at 203 dots per inch is 80 × 203 / 25.4 ≈ 639.4, rounded up to an image width
            // of 640 pixels.
            Assert.Equal((int)Math.Ceiling(80 * 203 / 25.4), largura);
            Assert.True(altura > largura);
        }
    }
}
