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
