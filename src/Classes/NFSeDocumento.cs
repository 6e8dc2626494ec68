/*
 * Plain data model of one DPS with no logic of its own. NFSeDocumento holds the header, provider,
 * taker, service items and optional work-site address, and the nested classes carry those parts.
 * Prestador, Tomador and Itens start as empty objects, so a new document never has them null.
 * EnderecoObra and PercentualTributosSN stay null until set.
 */
using System;
using System.Collections.Generic;

namespace Principal.Classes
{
    /// <summary>
    /// DPS (declaração de prestação de serviço) as NFSeUtil validates, serializes and turns into
    /// the national NFS-e XML.
    /// </summary>
    public class NFSeDocumento
    {
        public int CodEmp { get; set; }
        /// <summary>1 produção, 2 homologação.</summary>
        public int Ambiente { get; set; }
        public int Serie { get; set; }
        public long NumeroDPS { get; set; }
        public string IdDPS { get; set; }
        /// <summary>Data/hora com fuso, escrita como está em dhEmi.</summary>
        public string Emissao { get; set; }
        public DateTime Competencia { get; set; }
        public string MunicipioPrestacao { get; set; }
        /// <summary>
        /// Starts filled, so Prestador.Documento can be set without creating the object first.
        /// </summary>
        public NFSePrestador Prestador { get; set; } = new NFSePrestador();
        public NFSeTomador Tomador { get; set; } = new NFSeTomador();
        public List<NFSeItem> Itens { get; set; } = new List<NFSeItem>();
        /// <summary>
        /// Null unless the caller sets it; unlike the parts above, it has no initializer.
        /// </summary>
        public NFSeEnderecoObra EnderecoObra { get; set; }
        /// <summary>
        /// A stored figure; nothing here derives it from Itens.
        /// </summary>
        public decimal TotalServicos { get; set; }
        public decimal DescontoIncondicionado { get; set; }
        /// <summary>
        /// Nullable so that no value stays distinct from zero.
        /// </summary>
        public decimal? PercentualTributosSN { get; set; }
        public string Discriminacao { get; set; }
        public string OrdemServico { get; set; }
        public string Placa { get; set; }
        public string Quilometragem { get; set; }
        public string Observacao { get; set; }
    }

    public class NFSePrestador
    {
        public string Documento { get; set; }
        public string MunicipioIBGE { get; set; }
    }

    public class NFSeTomador
    {
        public string Documento { get; set; }
        public string Nome { get; set; }
        public string MunicipioIBGE { get; set; }
        public string CEP { get; set; }
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Email { get; set; }
    }

    public class NFSeItem
    {
        public int CodServico { get; set; }
        public string Descricao { get; set; }
        public decimal Quantidade { get; set; }
        public decimal ValorUnitario { get; set; }
        /// <summary>
        /// Set by the caller; nothing here computes it from Quantidade and ValorUnitario.
        /// </summary>
        public decimal Total { get; set; }
        public string CodigoNacional { get; set; }
        public string NBS { get; set; }
        public int TribISSQN { get; set; }
        public int Retencao { get; set; }
        /// <summary>
        /// Nullable, so a missing rate is kept apart from a zero rate.
        /// </summary>
        public decimal? AliquotaISS { get; set; }
    }

    public class NFSeEnderecoObra
    {
        public string CEP { get; set; }
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Complemento { get; set; }
        /// <summary>Município da prestação para o qual o endereço foi confirmado.</summary>
        public string MunicipioPrestacao { get; set; }
    }
}
