-- Schema of the Principal database (SQL Server, T-SQL): the tables and columns that the screens
-- in the build read and write, and the rows they need to exist beforehand.

-- Contas PIX (TipoCliente = 'PIX') e demais clientes.
CREATE TABLE Cliente (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    Nome varchar(100) NOT NULL,
    Apelido varchar(100),
    TipoCliente varchar(20),
    CodConta int,
    NomeConta varchar(100),
    TaxaCartao decimal(18,2),
    CodPlanoContas varchar(20),
    CodCentroCusto varchar(20),
    CodFornecedor varchar(20),
    TipoPIX varchar(20),
    TipoChave varchar(20),
    EmailMercadoPago varchar(100),
    CPFMercadoPago varchar(20),
    TokenMercadoPago varchar(500),
    Ambiente varchar(20),
    Inativo char(1) DEFAULT 'N',
    DataHoraUltimaGravacao datetime,
    UsuarioUltimaGravacao varchar(50)
)
GO
-- Credenciais de cada PSP de uma conta PIX (uma linha por CodPIX = Cliente.Codigo).
CREATE TABLE PIXCredenciais (
    CodPIX int PRIMARY KEY,
    ChavePIXInter varchar(500), ClienteIDInter varchar(500), ClienteSecretInter varchar(500),
    ArquivoChavePrimariaInter varchar(500), ArquivoCertificadoInter varchar(500), ScopesInter varchar(500),
    ClientIDAppLess varchar(500), ClientSecretAppLess varchar(500), SecretKeyAppLess varchar(500), ScopesAppLess varchar(500),
    ChavePIXC6Bank varchar(500), ClientIDC6Bank varchar(500), ClientSecretC6Bank varchar(500),
    ArquivoChavePrivadaC6Bank varchar(500), ArquivoCertificadoC6Bank varchar(500), ScopesC6Bank varchar(500),
    TokenPagBank varchar(500),
    ChavePIXSicredi varchar(500), ClientIDSicredi varchar(500), ClientSecretSicredi varchar(500),
    ArquivoChavePrivadaSicredi varchar(500), ArquivoCertificadoSicredi varchar(500),
    ChavePIXCielo varchar(500), ClientIDCielo varchar(500), ClientSecretCielo varchar(500),
    ArquivoCertificadoCielo varchar(500), ArquivoChavePrivadaCielo varchar(500)
)
GO
CREATE TABLE ContaBancaria (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    Descricao varchar(100) NOT NULL,
    Inativo char(1)
)
GO
CREATE TABLE Fornecedor (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    Nome varchar(100) NOT NULL,
    CNPJ varchar(14),
    Inativo char(1) DEFAULT 'N'
)
GO
-- Plano de contas: código texto; as contas analíticas têm as posições 9 a 11 diferentes de zero.
CREATE TABLE PlanoContas (
    Codigo varchar(20) PRIMARY KEY,
    Descricao varchar(100) NOT NULL
)
GO
CREATE TABLE CentroCusto (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    Descricao varchar(100) NOT NULL
)
GO
-- Títulos a receber e a pagar; DataPagamento e ValorPago preenchidos na baixa.
CREATE TABLE ContaReceber (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    CodCliente int,
    CodEmp int,
    DataPagamento datetime,
    ValorPago decimal(18,2)
)
GO
CREATE TABLE ContaPagar (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    CodFornecedor int,
    CodEmp int,
    DataPagamento datetime,
    ValorPago decimal(18,2)
)
GO
-- Trilha de auditoria (Variaveis.InsereLog).
CREATE TABLE Log (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    Registro varchar(200),
    Tela varchar(50),
    Acao varchar(20),
    Detalhe varchar(500),
    Usuario varchar(50),
    DataHora datetime
)
GO
-- Vínculo com a conta iFood do lojista: uma única linha (Codigo = 1), que a tela só atualiza.
CREATE TABLE IfoodConfiguracao (
    Codigo int PRIMARY KEY,
    ClienteID varchar(200),
    ClienteSecret varchar(200),
    URL varchar(500),
    Code varchar(100),
    CodeAutorizacao varchar(100),
    CodeVerificador varchar(500),
    Token varchar(max),
    RefreshToken varchar(max),
    Validade varchar(20),
    DataHoraGeracaoToken datetime
)
GO
INSERT INTO IfoodConfiguracao (Codigo) VALUES (1)
GO
-- Parâmetros do sistema: um valor texto por nome (BuscaParametros).
CREATE TABLE Parametros (
    Nome varchar(100) PRIMARY KEY,
    Valor varchar(500)
)
GO
-- Vendas: cabeçalho (VendaC) e itens (VendaD).
CREATE TABLE VendaC (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    CodEmp int NOT NULL,
    DataMovimento datetime NOT NULL
)
GO
CREATE TABLE VendaD (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    CodigoVendaC int NOT NULL,
    CodProduto int,
    Quantidade decimal(18,3),
    PrecoTotal decimal(18,2),
    DescontoTotal decimal(18,2) DEFAULT 0,
    PrecoCusto decimal(18,4) DEFAULT 0
)
GO
-- Empresas (lojas), numeradas de 1 a n; a sessão usa a empresa 1 (App.config).
CREATE TABLE Empresa (
    Codigo int PRIMARY KEY,
    Fantasia varchar(100),
    CNPJ varchar(14),
    Telefone varchar(20)
)
GO
INSERT INTO Empresa (Codigo, Fantasia) VALUES (1, 'LOJA 1')
GO
-- Parâmetros por empresa (BuscaParametroDinamico); criados com o valor padrão no primeiro uso.
CREATE TABLE ParametroDinamico (
    Nome varchar(100) NOT NULL,
    CodEmp int NOT NULL,
    Grupo varchar(50),
    Descricao varchar(200),
    Valor varchar(500),
    PRIMARY KEY (Nome, CodEmp)
)
GO
CREATE TABLE Secao (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    Descricao varchar(100) NOT NULL
)
GO
INSERT INTO Secao (Descricao) VALUES ('GERAL')
GO
-- Regras de tributação (cabeçalho).
CREATE TABLE TributacaoC (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    Descricao varchar(100) NOT NULL
)
GO
CREATE TABLE NCM (
    NCM varchar(10) PRIMARY KEY,
    Descricao varchar(500)
)
GO
CREATE TABLE Produto (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    Descricao varchar(120) NOT NULL,
    DescricaoResumida varchar(60),
    DescricaoCompleta varchar(500),
    CodSecao varchar(10),
    NomeSecao varchar(100),
    Unidade varchar(6),
    NCM varchar(10),
    DescricaoNCM varchar(150),
    CEST varchar(7),
    CodTributacao varchar(10),
    NomeTributacao varchar(100),
    CSTPisCofins varchar(3),
    CodCSTIBSCBC varchar(10),
    CodClassificacaoTributaria varchar(10),
    TipoProduto char(1),
    Ativo char(1),
    ProdutoBal char(1),
    TipoBalanca varchar(1),
    CodigoBalanca int,
    DescricaoBalanca varchar(60),
    ValidadeBalanca varchar(10),
    PermiteDecimal char(1),
    BotaoConsumer char(1),
    DescricaoConsumer varchar(100),
    UtilizaUsoContinuo char(1),
    DiasUsoContinuo varchar(10),
    EnviaForcaVendas char(1),
    ImprimirFicha char(1),
    Margem decimal(18,4),
    MargemPrazo decimal(18,4),
    QuantidadeEmbalagem decimal(18,3),
    CodFabricante varchar(30),
    CodFamilia varchar(10),
    CodPontoImpressao varchar(10),
    CodVasilhame varchar(10),
    CodProdutoANP varchar(20),
    DescricaoProdutoANP varchar(100),
    Corredor varchar(20),
    Prateleira varchar(20),
    Marca varchar(50),
    Modelo varchar(100),
    Ano varchar(9),
    Chassi varchar(17),
    Motor varchar(50),
    Frota varchar(30),
    Versao varchar(100),
    Cor varchar(30),
    Imagem varbinary(max),
    DataHoraUltimaGravacao datetime,
    UsuarioUltimaGravacao varchar(50)
)
GO
-- Preços por empresa; 1900-01-01 nas datas de promoção significa sem promoção.
CREATE TABLE ProdutoPreco (
    CodProduto int NOT NULL,
    CodEmp int NOT NULL,
    PrecoCusto decimal(18,4),
    PrecoVenda decimal(18,2),
    PrecoVendaPrazo decimal(18,2),
    PrecoPromocao decimal(18,2),
    DataInicioPromocao date,
    DataFimPromocao date,
    DiferencaGelado decimal(18,2),
    CodPromocaoC int,
    PRIMARY KEY (CodProduto, CodEmp)
)
GO
CREATE TABLE ProdutoEstoque (
    CodProduto int NOT NULL,
    CodEmp int NOT NULL,
    EstoqueAtual decimal(18,3),
    EstoqueMinimo decimal(18,3),
    EstoqueMaximo decimal(18,3),
    EstoqueCongelado char(1),
    PRIMARY KEY (CodProduto, CodEmp)
)
GO
-- Movimentos de estoque ('E' entrada).
CREATE TABLE Estoque (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    CodProduto int NOT NULL,
    CodEmp int NOT NULL,
    TipoMovimento char(1),
    Quantidade decimal(18,3),
    Entrada decimal(18,3),
    Venda decimal(18,3),
    Data date,
    DataHora datetime,
    Observacao varchar(200)
)
GO
-- Uma entrada ('E') soma a sua quantidade ao estoque atual do produto na mesma empresa.
CREATE TRIGGER EstoqueEntrada ON Estoque AFTER INSERT AS
UPDATE ProdutoEstoque SET EstoqueAtual = EstoqueAtual +
    (SELECT SUM(i.Quantidade) FROM inserted i WHERE i.TipoMovimento = 'E' AND i.CodProduto = ProdutoEstoque.CodProduto AND i.CodEmp = ProdutoEstoque.CodEmp)
WHERE EXISTS (SELECT 1 FROM inserted i WHERE i.TipoMovimento = 'E' AND i.CodProduto = ProdutoEstoque.CodProduto AND i.CodEmp = ProdutoEstoque.CodEmp)
GO
CREATE TABLE EAN (
    EAN varchar(20) NOT NULL,
    CodProduto int NOT NULL
)
GO
-- Vínculo do produto com o código e a embalagem de cada fornecedor.
CREATE TABLE ProdutoFornecedor (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    CodProduto int NOT NULL,
    CodFornecedor int NOT NULL,
    NomeFornecedor varchar(100),
    CodProdutoFornecedor varchar(60),
    QuantidadeEmbalagem decimal(18,3)
)
GO
-- Produtos compostos: componentes (CodProduto) de cada produto base.
CREATE TABLE ProdutoComponente (
    CodProdutoBase int NOT NULL,
    CodProduto int NOT NULL,
    Quantidade decimal(18,3) NOT NULL
)
GO
CREATE TABLE ProdutoAcrescimoDesconto (
    CodProduto int NOT NULL,
    CodEmp int NOT NULL,
    PercentualAcrescimo decimal(18,2),
    PercentualDesconto decimal(18,2),
    PRIMARY KEY (CodProduto, CodEmp)
)
GO
-- Etiquetas de gôndola agendadas para impressão.
CREATE TABLE AgendamentoEtiqueta (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    CodProduto int NOT NULL,
    Descricao varchar(120),
    DescricaoResumida varchar(60),
    Unidade varchar(6),
    CodFabricante varchar(30),
    PrecoVenda varchar(20),
    PrecoPrazo varchar(20),
    Quantidade int,
    Usuario varchar(50),
    DataHora datetime,
    Impresso char(1)
)
GO
-- Notas fiscais (cabeçalho e itens); Status 'PENDENTE' até o envio.
CREATE TABLE NotaFiscalC (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    CodEmp int NOT NULL,
    NumeroNota int,
    ModeloNota varchar(5),
    Status varchar(20)
)
GO
CREATE TABLE NotaFiscalD (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    CodNotaFiscalC int NOT NULL,
    CodProduto int NOT NULL,
    NomeProduto varchar(120),
    NCM varchar(10),
    CSTPisCofins varchar(3),
    CodTributacao varchar(10)
)
GO
-- Desmembramentos de produto cadastrados (um produto com desmembramento ativo não entra em kit).
CREATE TABLE DesmembramentoC (
    Codigo int IDENTITY(1,1) PRIMARY KEY,
    CodProduto int NOT NULL,
    Inativo char(1) DEFAULT 'N'
)
GO
