/*
 * Holds helpers for building and checking an electronic service invoice declaration (DPS) from an
 * NFSeDocumento. Small string helpers normalise documents, digits and money. DocumentoValido
 * checks CPF/CNPJ check digits, and Validar applies the business rules that GerarDps depends on.
 * GerarDps runs Validar first, then requires an IdDPS that equals MontarId. Only after both checks
 * does it build the namespaced XML and return it as UTF-8 text. Serializar/Desserializar
 * round-trip the whole document model with XmlSerializer, and LerXml parses arbitrary XML text
 * with DTDs prohibited.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Principal.Classes
{
    public static class NFSeUtil
    {
        public const string Namespace = "http://www.sped.fazenda.gov.br/nfse";
        public static string Digitos(string s) => Regex.Replace(s ?? "", "[^0-9]", "");
        /// <summary>
        /// Uppercases and keeps only A–Z and 0–9, so punctuation in a formatted CPF or CNPJ is
        /// dropped while letters in an alphanumeric CNPJ survive.
        /// </summary>
        public static string Documento(string s) => Regex.Replace((s ?? "").ToUpperInvariant(), "[^A-Z0-9]", "");
        /// <summary>
        /// A null input is treated as empty, so it fails for any positive length.
        /// </summary>
        public static bool CodigoNumerico(string s, int tamanho) => Regex.IsMatch(s ?? "", "^[0-9]{" + tamanho + "}$");
        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator whatever the machine locale, e.g.
        /// 1234.5 becomes "1234.50".
        /// </summary>
        public static string Valor(decimal n) => n.ToString("0.00", CultureInfo.InvariantCulture);
        public static DateTimeOffset AgoraBrasil() => TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("E. South America Standard Time"));
        public static string Serializar(NFSeDocumento d)
        {
            // StringWriter reports UTF-16, so the declaration written by XmlSerializer names
            // utf-16 rather than the UTF-8 used by GerarDps.
            using (var w = new StringWriter(CultureInfo.InvariantCulture))
            {
                new XmlSerializer(typeof(NFSeDocumento)).Serialize(w, d); return w.ToString();
            }
        }
        public static NFSeDocumento Desserializar(string s)
        {
            // The reader prohibits DTDs and has no resolver, so no external resources are fetched
            // while parsing.
            using (var sr = new StringReader(s))
            using (var reader = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                return (NFSeDocumento)new XmlSerializer(typeof(NFSeDocumento)).Deserialize(reader);
        }
        public static XDocument LerXml(string s)
        {
            using (var sr = new StringReader(s))
            using (var reader = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                return XDocument.Load(reader);
        }
        /// <summary>
        /// An 11-digit numeric value is checked as a CPF; anything else must match the 14-character
        /// CNPJ pattern. Values made of one repeated character are rejected even when their digits
        /// would compute correctly.
        /// </summary>
        public static bool DocumentoValido(string documento)
        {
            string d = Documento(documento);
            if (d.Length == 11 && CodigoNumerico(d, 11))
            {
                if (d.Distinct().Count() == 1) return false;
                // Each CPF check digit weights the preceding digits from t+1 down to 2 and takes
                // sum*10 mod 11, with 10 mapped to 0. For 11144477735 the first sum is 162, 1620
                // mod 11 = 3, and the second sum is 204, 2040 mod 11 = 5.
                for (int t = 9; t <= 10; t++)
                {
                    int s = 0; for (int i = 0; i < t; i++) s += (d[i] - '0') * (t + 1 - i);
                    int dv = s * 10 % 11; if (dv == 10) dv = 0; if (d[t] - '0' != dv) return false;
                }
                return true;
            }
            if (!Regex.IsMatch(d, "^[A-Z0-9]{12}[0-9]{2}$") || d.Distinct().Count() == 1) return false;
            // Letters are weighted by their character code minus '0', so 'A' counts as 17. The
            // second weight row is one longer because it also covers the first check digit.
            int[][] pesos = { new[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 }, new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 } };
            for (int t = 0; t < 2; t++)
            {
                int soma = 0; for (int i = 0; i < pesos[t].Length; i++) soma += (d[i] - '0') * pesos[t][i];
                // A remainder of 0 or 1 gives check digit 0; otherwise it is 11 minus the
                // remainder, e.g. remainder 3 gives 8.
                int r = soma % 11, dv = r < 2 ? 0 : 11 - r;
                if (d[12 + t] - '0' != dv) return false;
            }
            return true;
        }
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure with an
        /// InvalidOperationException carrying a user-facing message. Nothing is returned on
        /// success.
        /// </summary>
        public static void Validar(NFSeDocumento d)
        {
            if (d.CodEmp <= 0 || d.Ambiente < 1 || d.Ambiente > 2) throw new InvalidOperationException("Empresa/ambiente inválido.");
            if (d.Serie < 1 || d.Serie > 49999) throw new InvalidOperationException("Configure uma série de DPS entre 1 e 49999 para emissão por aplicativo próprio.");
            // The provider must be a valid CNPJ: a valid 11-digit CPF still fails the length
            // check.
            if (!DocumentoValido(d.Prestador.Documento) || Documento(d.Prestador.Documento).Length != 14) throw new InvalidOperationException("CNPJ do prestador inválido.");
            if (!DocumentoValido(d.Tomador.Documento)) throw new InvalidOperationException("CPF/CNPJ do tomador inválido.");
            if (string.IsNullOrWhiteSpace(d.Tomador.Nome) || d.Tomador.Nome.Length > 200) throw new InvalidOperationException("Informe o nome do tomador.");
            if (!CodigoNumerico(d.Prestador.MunicipioIBGE, 7) || !CodigoNumerico(d.MunicipioPrestacao, 7) || !CodigoNumerico(d.Tomador.MunicipioIBGE, 7)) throw new InvalidOperationException("Confira os códigos IBGE do prestador, tomador e local da prestação.");
            if (!CodigoNumerico(Digitos(d.Tomador.CEP), 8) || string.IsNullOrWhiteSpace(d.Tomador.Endereco) || string.IsNullOrWhiteSpace(d.Tomador.Numero) || string.IsNullOrWhiteSpace(d.Tomador.Bairro)) throw new InvalidOperationException("Informe o endereço nacional completo do tomador, incluindo CEP.");
            if (!DateTimeOffset.TryParse(d.Emissao, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset emissao)) throw new InvalidOperationException("Data/hora de emissão inválida.");
            // Only calendar dates are compared, so a competence on the same day as emission passes
            // whatever the times are.
            if (d.Competencia.Date > emissao.Date) throw new InvalidOperationException("Competência não pode ser posterior à emissão.");
            if (d.Itens.Count == 0) throw new InvalidOperationException("Adicione pelo menos um serviço.");
            foreach (var t in d.Itens)
            {
                if (t.CodServico <= 0 || string.IsNullOrWhiteSpace(t.Descricao) || t.Descricao.Length > 500 || t.Quantidade <= 0 || t.ValorUnitario < 0 || t.Total <= 0) throw new InvalidOperationException("Confira descrição, quantidade e preço dos serviços.");
                if (!CodigoNumerico(t.CodigoNacional, 6) || !CodigoNumerico(t.NBS, 9)) throw new InvalidOperationException("Cadastre código nacional de 6 dígitos e NBS de 9 dígitos.");
                if (t.TribISSQN != 1) throw new InvalidOperationException("Esta emissão de auto center atende operação tributável. Situações especiais de ISS exigem os grupos adicionais correspondentes.");
                if (t.Retencao != 1 && t.Retencao != 2) throw new InvalidOperationException("Selecione não retido ou retido pelo tomador. Não há intermediário nesta emissão.");
                // When AliquotaISS is null, both comparisons are false and this passes; the next
                // check demands a positive rate only when Retencao is 2.
                if (t.AliquotaISS < 0 || t.AliquotaISS > 100) throw new InvalidOperationException("Alíquota inválida.");
                if (t.Retencao == 2 && (t.AliquotaISS == null || t.AliquotaISS <= 0)) throw new InvalidOperationException("Informe a alíquota aplicável ao ISS retido.");
            }
            if (ExigeEnderecoObra(d))
            {
                ValidarEnderecoObra(d.EnderecoObra);
                if (d.EnderecoObra.MunicipioPrestacao != d.MunicipioPrestacao) throw new InvalidOperationException("Confirme o endereço da obra para o município atual da prestação.");
            }
            // GerarDps writes the classification and tax group from the first item only, so every
            // item must match it on these fields; nullable AliquotaISS values compare equal only
            // when both are null or both hold the same value.
            var primeiro = d.Itens[0];
            if (d.Itens.Any(i => i.CodigoNacional != primeiro.CodigoNacional || i.NBS != primeiro.NBS || i.TribISSQN != primeiro.TribISSQN || i.Retencao != primeiro.Retencao || i.AliquotaISS != primeiro.AliquotaISS)) throw new InvalidOperationException("Uma DPS deve reunir serviços com a mesma classificação e tratamento fiscal. Separe os demais em outra emissão.");
            if (d.TotalServicos > 9999999999999.99m) throw new InvalidOperationException("Total dos serviços excede o limite monetário suportado.");
            // Zero discount is allowed, but it must still be below the total, so a zero total
            // always fails here.
            if (d.DescontoIncondicionado < 0 || d.DescontoIncondicionado >= d.TotalServicos) throw new InvalidOperationException("O desconto deve ser menor que o total dos serviços.");
            if (d.PercentualTributosSN == null || d.PercentualTributosSN < 0 || d.PercentualTributosSN > 100) throw new InvalidOperationException("Informe o percentual aproximado dos tributos do Simples (pTotTribSN), conforme sua configuração fiscal.");
            if (string.IsNullOrWhiteSpace(d.Discriminacao)) throw new InvalidOperationException("Informe a discriminação dos serviços.");
        }
        /// <summary>
        /// Concatenates "DPS", the provider IBGE code, "2", the normalised CNPJ, the series padded
        /// to 5 digits and the number padded to 15. With 7-digit IBGE and a 14-character CNPJ that
        /// is 45 characters, e.g. series 1 and number 42 end in "00001000000000000042".
        /// </summary>
        public static string MontarId(NFSeDocumento d) => "DPS" + d.Prestador.MunicipioIBGE + "2" + Documento(d.Prestador.Documento) + d.Serie.ToString("00000", CultureInfo.InvariantCulture) + d.NumeroDPS.ToString("000000000000000", CultureInfo.InvariantCulture);

        public static bool ExigeEnderecoObra(NFSeDocumento d)
        {
            // A null document gives false; otherwise any one item with a listed code makes the
            // work address mandatory.
            return d != null && d.Itens.Any(i => CodigoExigeObra(i.CodigoNacional));
        }
        private static bool CodigoExigeObra(string codigo)
        {
            switch (codigo)
            {
                case "070201": case "070202": case "070401": case "070501": case "070502":
                case "070601": case "070602": case "070701": case "070801": case "071701":
                case "071901": case "141403": case "141404":
                    return true;
                default:
                    return false;
            }
        }
        public static void ValidarEnderecoObra(NFSeEnderecoObra endereco)
        {
            // The CEP is compared by its digits only. The other fields are measured after
            // trimming, and the complement is optional up to 156 characters.
            if (endereco == null || !CodigoNumerico(Digitos(endereco.CEP), 8) || !CampoObraValido(endereco.Logradouro, 255) || !CampoObraValido(endereco.Numero, 60) || !CampoObraValido(endereco.Bairro, 60) || (endereco.Complemento ?? "").Trim().Length > 156)
                throw new InvalidOperationException("Informe o CEP, logradouro, número e bairro válidos da obra.");
        }
        private static bool CampoObraValido(string valor, int limite)
        {
            return !string.IsNullOrWhiteSpace(valor) && valor.Trim().Length <= limite;
        }
        /// <summary>
        /// Returns null when no work address is needed; XElement skips null content, so the "obra"
        /// group simply disappears from "serv".
        /// </summary>
        private static XElement GrupoObra(XNamespace n, NFSeDocumento d)
        {
            if (!ExigeEnderecoObra(d)) return null;
            NFSeEnderecoObra e = d.EnderecoObra;
            return new XElement(n + "obra", new XElement(n + "end",
                new XElement(n + "CEP", Digitos(e.CEP)), new XElement(n + "xLgr", e.Logradouro.Trim()), new XElement(n + "nro", e.Numero.Trim()),
                string.IsNullOrWhiteSpace(e.Complemento) ? null : new XElement(n + "xCpl", e.Complemento.Trim()), new XElement(n + "xBairro", e.Bairro.Trim())));
        }
        /// <summary>
        /// Validar must pass and IdDPS must already equal MontarId for a positive NumeroDPS.
        /// Because of that, the caller has to reserve the number and store the identifier before
        /// calling this.
        /// </summary>
        public static string GerarDps(NFSeDocumento d)
        {
            Validar(d);
            if (d.NumeroDPS <= 0 || d.IdDPS != MontarId(d)) throw new InvalidOperationException("Reserve e confira a identificação da DPS antes de gerar o XML.");
            XNamespace n = Namespace;
            var prestador = new XElement(n + "prest", new XElement(n + "CNPJ", Documento(d.Prestador.Documento)));
            // The tax regime values are fixed here and do not come from the document.
            prestador.Add(new XElement(n + "regTrib", new XElement(n + "opSimpNac", 3), new XElement(n + "regApTribSN", 1), new XElement(n + "regEspTrib", 0)));
            var tomador = new XElement(n + "toma",
                new XElement(n + (Documento(d.Tomador.Documento).Length == 11 ? "CPF" : "CNPJ"), Documento(d.Tomador.Documento)),
                new XElement(n + "xNome", d.Tomador.Nome.Trim()),
                new XElement(n + "end", new XElement(n + "endNac", new XElement(n + "cMun", d.Tomador.MunicipioIBGE), new XElement(n + "CEP", Digitos(d.Tomador.CEP))),
                new XElement(n + "xLgr", d.Tomador.Endereco), new XElement(n + "nro", d.Tomador.Numero), new XElement(n + "xBairro", d.Tomador.Bairro)));
            if (!string.IsNullOrWhiteSpace(d.Tomador.Email)) tomador.Add(new XElement(n + "email", d.Tomador.Email.Trim()));
            var primeiro = d.Itens[0];
            var tribMun = new XElement(n + "tribMun",
                new XElement(n + "tribISSQN", primeiro.TribISSQN),
                new XElement(n + "tpRetISSQN", primeiro.Retencao));
            // Only a retained ISS writes pAliq; Validar guarantees AliquotaISS has a value in that
            // case.
            if (primeiro.Retencao == 2) tribMun.Add(new XElement(n + "pAliq", Valor(primeiro.AliquotaISS.Value)));
            var valores = new XElement(n + "valores", new XElement(n + "vServPrest", new XElement(n + "vServ", Valor(d.TotalServicos))));
            // The discount group is omitted entirely when the discount is zero.
            if (d.DescontoIncondicionado > 0) valores.Add(new XElement(n + "vDescCondIncond", new XElement(n + "vDescIncond", Valor(d.DescontoIncondicionado))));
            valores.Add(new XElement(n + "trib", tribMun,
                new XElement(n + "totTrib", new XElement(n + "pTotTribSN", Valor(d.PercentualTributosSN.Value)))));
            string discriminacao = d.Discriminacao.Trim();
            // Service order, plate, mileage and observation are appended on new lines after the
            // trimmed description. The 2000-character limit is checked on this combined text, not
            // on Discriminacao alone.
            if (!string.IsNullOrWhiteSpace(d.OrdemServico)) discriminacao += "\nOS: " + d.OrdemServico;
            if (!string.IsNullOrWhiteSpace(d.Placa)) discriminacao += "\nPlaca: " + d.Placa;
            if (!string.IsNullOrWhiteSpace(d.Quilometragem)) discriminacao += "\nQuilometragem: " + d.Quilometragem;
            if (!string.IsNullOrWhiteSpace(d.Observacao)) discriminacao += "\n" + d.Observacao;
            if (discriminacao.Length > 2000) throw new InvalidOperationException("A discriminação completa deve ter no máximo 2000 caracteres.");
            var inf = new XElement(n + "infDPS",
                new XAttribute("Id", d.IdDPS),
                new XElement(n + "tpAmb", d.Ambiente),
                new XElement(n + "dhEmi", d.Emissao),
                new XElement(n + "verAplic", "PrincipalNFSe1.0"),
                new XElement(n + "serie", d.Serie),
                new XElement(n + "nDPS", d.NumeroDPS),
                new XElement(n + "dCompet", d.Competencia.ToString("yyyy-MM-dd")),
                new XElement(n + "tpEmit", 1),
                d.Ambiente == 2 ? new XElement(n + "finNFSe", 0) : null,
                new XElement(n + "cLocEmi", d.Prestador.MunicipioIBGE),
                prestador, tomador,
                new XElement(n + "serv", new XElement(n + "locPrest", new XElement(n + "cLocPrestacao", d.MunicipioPrestacao)),
                    new XElement(n + "cServ", new XElement(n + "cTribNac", primeiro.CodigoNacional),
                        new XElement(n + "xDescServ", discriminacao),
                        new XElement(n + "cNBS", primeiro.NBS)), GrupoObra(n, d)), valores);
            var doc = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement(n + "DPS", new XAttribute("versao", "1.01"), inf));
            using (var ms = new MemoryStream())
            {
                // UTF8Encoding(false, true) writes no byte-order mark and throws on invalid
                // characters. CloseOutput false keeps the stream open so its bytes can be read
                // after the writer is disposed.
                var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false, true), OmitXmlDeclaration = false, Indent = true, NewLineHandling = NewLineHandling.Entitize, CloseOutput = false };
                using (var xml = XmlWriter.Create(ms, settings))
                    doc.Save(xml);
                // The writer must be disposed first, which flushes it, so the buffer holds the
                // complete document before it is decoded back with the same strict encoding.
                return new UTF8Encoding(false, true).GetString(ms.ToArray());
            }
        }
    }
}
