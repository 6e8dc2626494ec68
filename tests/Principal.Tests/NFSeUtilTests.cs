/*
 * Tests NFSeUtil on one NFSeDocumento built by Documento: CPF and CNPJ check digits, the DPS XML
 * and its Id, the rules Validar and GerarDps enforce, a serialize/deserialize round trip and the
 * Brasília offset of AgoraBrasil. Each refusal case copies the valid document and breaks exactly
 * one thing, so the exception message must come from that rule.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Principal.Classes;
using Xunit;

namespace Principal.Tests
{
    public class NFSeUtilTests
    {
        /// <summary>
        /// Builds a document that passes every check. IdDPS is computed last from the fields
        /// already set, so changing Serie or NumeroDPS afterwards leaves the Id out of step.
        /// </summary>
        static NFSeDocumento Documento()
        {
            var d = new NFSeDocumento
            {
                CodEmp = 1, Ambiente = 2, Serie = 12, NumeroDPS = 7, Emissao = "2026-12-15T10:00:00-03:00",
                Competencia = new DateTime(2026, 12, 15), MunicipioPrestacao = "3550308",
                TotalServicos = 150m, DescontoIncondicionado = 10m, PercentualTributosSN = 6m,
                Discriminacao = "Troca de óleo", OrdemServico = "55", Placa = "ABC1D23"
            };
            d.Prestador.Documento = "11.222.333/0001-81";
            d.Prestador.MunicipioIBGE = "3550308";
            d.Tomador.Documento = "529.982.247-25";
            d.Tomador.Nome = "Maria";
            d.Tomador.MunicipioIBGE = "3550308";
            d.Tomador.CEP = "01001-000";
            d.Tomador.Endereco = "Praça da Sé";
            d.Tomador.Numero = "1";
            d.Tomador.Bairro = "Sé";
            d.Itens.Add(new NFSeItem { CodServico = 1, Descricao = "Mão de obra", Quantidade = 1, ValorUnitario = 150, Total = 150, CodigoNacional = "140101", NBS = "123456789", TribISSQN = 1, Retencao = 1 });
            d.IdDPS = NFSeUtil.MontarId(d);
            return d;
        }

        [Fact]
        public void ValidaCpfECnpjNumericoEAlfanumerico()
        {
            Assert.True(NFSeUtil.DocumentoValido("529.982.247-25"));
            Assert.False(NFSeUtil.DocumentoValido("529.982.247-24"));
            // All-equal digits are refused even though such numbers satisfy the check-digit
            // arithmetic.
            Assert.False(NFSeUtil.DocumentoValido("111.111.111-11"));
            Assert.True(NFSeUtil.DocumentoValido("11.222.333/0001-81"));
            // For an alphanumeric CNPJ, lower-case letters are accepted and a wrong final check
            // digit is refused.
            Assert.True(NFSeUtil.DocumentoValido("12.abc.345/01de-35"));
            Assert.False(NFSeUtil.DocumentoValido("12.ABC.345/01DE-36"));
        }

        [Fact]
        public void GeraDpsComIdEGruposDoDocumento()
        {
            var d = Documento();

            XDocument xml = XDocument.Parse(NFSeUtil.GerarDps(d));
            XNamespace n = NFSeUtil.Namespace;

            Assert.Equal(45, d.IdDPS.Length);
            // The 45 characters are DPS, the 7-digit municipality 3550308, a single 2, the 14 CNPJ
            // digits without punctuation, Serie 12 padded to 00012 and NumeroDPS 7 padded to 15
            // digits.
            Assert.Equal("DPS3550308211222333000181000120000000000000" + "07", d.IdDPS);
            var inf = xml.Root.Element(n + "infDPS");
            Assert.Equal(d.IdDPS, (string)inf.Attribute("Id"));
            // An 11-digit tomador document comes out as a CPF element, first in the toma group.
            Assert.Equal("CPF", inf.Element(n + "toma").Elements().First().Name.LocalName);
            Assert.Equal("150.00", (string)inf.Descendants(n + "vServ").Single());
            Assert.Equal("10.00", (string)inf.Descendants(n + "vDescIncond").Single());
            // OrdemServico and Placa are appended to Discriminacao, each on its own line.
            Assert.Equal("Troca de óleo\nOS: 55\nPlaca: ABC1D23", (string)inf.Descendants(n + "xDescServ").Single());
            Assert.Equal(new[] { "cTribNac", "xDescServ", "cNBS" }, inf.Descendants(n + "cServ").Single().Elements().Select(e => e.Name.LocalName));
            // Service code 140101 carries no obra group, while code 070201 in the refusal test
            // demands obra data.
            Assert.Null(inf.Descendants(n + "obra").FirstOrDefault());
        }

        [Fact]
        public void RecusaDocumentoInconsistente()
        {
            // Serie is changed after MontarId, so GerarDps refuses the document with a message
            // mentioning Reserve.
            var semId = Documento(); semId.Serie = 13;
            // A discount equal to the 150.00 of services is refused. So are a CPF as prestador,
            // Retencao 2 on the item (the message mentions alíquota) and service code 070201.
            var desconto = Documento(); desconto.DescontoIncondicionado = 150m;
            var prestadorCpf = Documento(); prestadorCpf.Prestador.Documento = "529.982.247-25";
            var retido = Documento(); retido.Itens[0].Retencao = 2;
            var obra = Documento(); obra.Itens[0].CodigoNacional = "070201";

            Assert.Contains("Reserve", Assert.Throws<InvalidOperationException>(() => NFSeUtil.GerarDps(semId)).Message);
            Assert.Contains("desconto", Assert.Throws<InvalidOperationException>(() => NFSeUtil.Validar(desconto)).Message);
            Assert.Contains("CNPJ do prestador", Assert.Throws<InvalidOperationException>(() => NFSeUtil.Validar(prestadorCpf)).Message);
            Assert.Contains("alíquota", Assert.Throws<InvalidOperationException>(() => NFSeUtil.Validar(retido)).Message);
            Assert.Contains("obra", Assert.Throws<InvalidOperationException>(() => NFSeUtil.Validar(obra)).Message);
        }

        [Fact]
        public void SerializaEDesserializaODocumento()
        {
            var d = Documento();

            var lido = NFSeUtil.Desserializar(NFSeUtil.Serializar(d));

            Assert.Equal(d.IdDPS, lido.IdDPS);
            Assert.Equal("Maria", lido.Tomador.Nome);
            Assert.Equal(6m, lido.PercentualTributosSN);
            Assert.Equal("123456789", lido.Itens.Single().NBS);
            // Both documents must give exactly the same DPS text, so every field GerarDps reads
            // survives the round trip.
            Assert.Equal(NFSeUtil.GerarDps(d), NFSeUtil.GerarDps(lido));
        }

        [Fact]
        public void AgoraBrasilUsaOFusoDeBrasilia()
        {
            Assert.Equal(TimeSpan.FromHours(-3), NFSeUtil.AgoraBrasil().Offset);
        }
    }
}
