/*
 * Drives the CadPIX form end to end and checks three things: the message texts it raises, the
 * contents of its controls, and the rows it leaves in the database. Each test first seeds its own
 * accounts, suppliers, cost centres, chart-of-accounts entries or PIX records through Banco. It
 * then opens a fresh form through NaTela and acts on it by name: it types into boxes and leaves
 * them, clicks toolbar buttons, and sends keys. Answers to prompts and callbacks for child forms
 * are passed in the order the test expects them to be needed. The string list NaTela returns is
 * compared with the expected messages, in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Principal.Tests
{
    public class CadPIXTests
    {
        /// <summary>
        /// Each call builds a new CadPIX, so no form state carries over between tests. The
        /// respostas are forwarded unchanged. The tests supply them in the same order as the
        /// prompts or child forms their steps trigger.
        /// </summary>
        static List<string> NaTela(Action<CadPIX> passos, params object[] respostas) => Ui.NaTela(() => new CadPIX(), passos, respostas);

        /// <summary>
        /// Looks up a control on the form by name, typed as T.
        /// </summary>
        static T C<T>(CadPIX tela, string nome) where T : Control => Ui.Campo<T>(tela, nome);
        /// <summary>
        /// Reads the Text of any named control, so it serves combo boxes as well as text boxes.
        /// </summary>
        static string Texto(CadPIX tela, string nome) => Ui.Campo<Control>(tela, nome).Text;

        /// <summary>Types into a box and leaves it.</summary>
        static void Digitar(CadPIX tela, string caixa, string texto)
        {
            // Focusing the box first lets the later focus move count as leaving it.
            var controle = C<Control>(tela, caixa);
            controle.Focus();
            controle.Text = texto;
            // Moving focus to the checkbox is how the box is left. The form's reaction to leaving
            // a box, such as loading a typed code or looking up an account, only happens because
            // of this line.
            C<CheckBox>(tela, "chkInativo").Focus();
        }

        /// <summary>
        /// Clicks a toolbar button directly, with no mouse or focus involved.
        /// </summary>
        static void Clicar(CadPIX tela, string item) => Ui.Campo<ToolStripButton>(tela, item).PerformClick();

        /// <summary>
        /// Seeds an active bank account and returns the int code that Banco.Inserir gives back,
        /// which the tests type into the form.
        /// </summary>
        static int Conta(string descricao) => Banco.Inserir("INSERT INTO ContaBancaria (Descricao, Inativo) VALUES (@p0, 'N')", descricao);
        static int Fornecedor(string nome) => Banco.Inserir("INSERT INTO Fornecedor (Nome, Inativo) VALUES (@p0, 'N')", nome);
        static int CentroCusto(string descricao) => Banco.Inserir("INSERT INTO CentroCusto (Descricao) VALUES (@p0)", descricao);
        /// <summary>
        /// Chart-of-accounts codes are strings chosen by the caller, so nothing is returned.
        /// </summary>
        static void Plano(string codigo, string descricao) => Banco.Valor("INSERT INTO PlanoContas (Codigo, Descricao) VALUES (@p0, @p1)", codigo, descricao);

        /// <summary>
        /// Seeds a complete PIX record. The Cliente row has type PIX, a 1.5 rate, blank plan,
        /// centre and supplier, and is inactive ('S'). A PIXCredenciais row keyed by the new code
        /// holds one distinct value per credential column, so a loaded screen can be checked field
        /// by field.
        /// </summary>
        static int ContaPix(string nome, int conta)
        {
            int codigo = Banco.Inserir("INSERT INTO Cliente (Nome, Apelido, CodConta, TipoCliente, TipoPIX, Inativo, TaxaCartao, CodPlanoContas, CodCentroCusto, CodFornecedor, DataHoraUltimaGravacao, UsuarioUltimaGravacao) " +
                "VALUES (@p0, @p0, @p1, 'PIX', 'C6Bank', 'S', 1.5, '', '', '', '2026-12-01 08:09:10', 'ANA')", nome, conta);
            Banco.Valor("INSERT INTO PIXCredenciais (CodPIX, ChavePIXInter, ArquivoChavePrimariaInter, ClientIDC6Bank, ArquivoCertificadoC6Bank, TokenPagBank, ClientSecretSicredi, ArquivoChavePrivadaCielo) " +
                "VALUES (@p0, 'chave@inter', '/certs/inter.key', 'c6-id', '/certs/c6.cer', 'token-pag', 'sicredi-secret', '/certs/cielo.key')", codigo);
            return codigo;
        }

        [Fact]
        public void AbreComFocoNoCodigo()
        {
            // On a new form the code box has focus, and the rate shows as 0,00 in comma-decimal
            // format.
            var mensagens = NaTela(tela =>
            {
                Assert.Same(C<TextBox>(tela, "txbCodigo"), tela.ActiveControl);
                Assert.Equal("0,00", Texto(tela, "txbTaxa"));
            });
            Assert.Empty(mensagens);
        }

        [Fact]
        public void CodigoCarregaContaECredenciaisOuLimpaQuandoNaoExiste()
        {
            // Loads a seeded record by typing its code. Loading by code must fill every field, and
            // an unknown code must clear the screen.
            int conta = Conta("Banco da Carga");
            int codigo = ContaPix("PIX da Carga", conta);
            var mensagens = NaTela(tela =>
            {
                Digitar(tela, "txbCodigo", codigo.ToString());
                Assert.Equal("PIX da Carga", Texto(tela, "txbDescricao"));
                Assert.Equal(conta.ToString(), Texto(tela, "txbCodConta"));
                Assert.Equal("Banco da Carga", Texto(tela, "txbNomeConta"));
                // The stored 1.5 is shown with two decimals and a comma, as 1,50.
                Assert.Equal("1,50", Texto(tela, "txbTaxa"));
                Assert.Equal("C6Bank", Texto(tela, "cmbPSP"));
                Assert.True(C<CheckBox>(tela, "chkInativo").Checked);
                // Once a record is loaded, the code box is disabled.
                Assert.False(C<TextBox>(tela, "txbCodigo").Enabled);
                Assert.Equal("ANA 01/12/2026 08:09:10", Ui.Campo<ToolStripStatusLabel>(tela, "toolUsuariodata").Text);
                // Pairs each seeded credential value with the box that shows it. The seeded
                // ArquivoChavePrimariaInter column appears in txtArquivoChavePrivadaInter.
                Assert.Equal(new[] { "chave@inter", "/certs/inter.key", "c6-id", "/certs/c6.cer", "token-pag", "sicredi-secret", "/certs/cielo.key" },
                    new[] { "txtChavePIXInter", "txtArquivoChavePrivadaInter", "txtClientIDC6Bank", "txtArquivoCertificadoC6Bank", "txbTokenPagBank", "txtClientSecretSicredi", "txbChavePrivadaCielo" }.Select(n => Texto(tela, n)));

                // Clearing is needed first, because the code box stays disabled while a record is
                // loaded.
                Clicar(tela, "toolLimpar");
                Digitar(tela, "txbCodigo", "999999");
                Assert.Equal("", Texto(tela, "txbCodigo"));
                Assert.Equal("", Texto(tela, "txbDescricao"));
            });
            // Only the unknown code 999999 produces a message.
            Assert.Equal(new[] { "Nenhum dado foi encontrado!" }, mensagens);
        }

        [Fact]
        public void BuscarDevolveOCodigoEscolhido()
        {
            int codigo = ContaPix("PIX da Busca", Conta("Banco da Busca"));
            NaTela(tela =>
            {
                // The callback picks the seeded code in the search form, and that code must end up
                // in the code box.
                Clicar(tela, "toolBuscar");
                Assert.Equal(codigo.ToString(), Texto(tela, "txbCodigo"));
            }, (Action<Form>)(f => Ui.Escolher(f, codigo)));
        }

        [Fact]
        public void GravarValidaNaOrdem()
        {
            int conta = Conta("Banco da Validação");
            Plano("90010100001", "Tarifa da Validação");
            int centro = CentroCusto("Centro da Validação");
            int fornecedor = Fornecedor("Fornecedor da Validação");
            // Seeding a PIX record with the same description makes the last validation step fail.
            ContaPix("PIX Repetido", conta);
            var mensagens = NaTela(tela =>
            {
                // Each save reports only the first rule that fails. The steps fix one field at a
                // time, so the seven saves produce the seven messages in order: blank description,
                // blank account, rate "abc", then a nonzero rate of 2,50 that requires plan,
                // centre and supplier in turn, and finally the duplicate description.
                Clicar(tela, "toolGravar");
                Digitar(tela, "txbDescricao", "PIX Repetido");
                Clicar(tela, "toolGravar");
                // A code typed into the account name box and left is resolved as an account.
                Digitar(tela, "txbNomeConta", conta.ToString());
                Digitar(tela, "txbTaxa", "abc");
                Clicar(tela, "toolGravar");
                Digitar(tela, "txbTaxa", "2,50");
                Clicar(tela, "toolGravar");
                Digitar(tela, "txbDescricaoPlanoContas", "90010100001");
                Clicar(tela, "toolGravar");
                Digitar(tela, "txbDescricaoCentroCusto", centro.ToString());
                Clicar(tela, "toolGravar");
                Digitar(tela, "txbFornecedor", fornecedor.ToString());
                Clicar(tela, "toolGravar");
            });
            Assert.Equal(new[]
            {
                "Descricao Não Pode Ficar em Branco!", "Conta Não Pode Ficar em Branco!", "Informe uma taxa válida.",
                "Quando possúi taxa, o Plano de Contas deve ser informado!", "Quando possúi taxa, o Centro de Custo deve ser informado!",
                "Quando possúi taxa, Fornecedor deve ser informado!", "Cadastro já existe, verifique!"
            }, mensagens);
        }

        [Fact]
        public void GravarIncluiEAtualizaContaECredenciais()
        {
            int conta = Conta("Banco da Gravação");
            int codigo = 0;
            var mensagens = NaTela(tela =>
            {
                Digitar(tela, "txbDescricao", "PIX Gravado");
                Digitar(tela, "txbNomeConta", conta.ToString());
                // Selects one provider yet also fills a credential that belongs to another
                // provider. The saved rows show that both are stored.
                C<ComboBox>(tela, "cmbPSP").Text = "Cielo";
                C<ComboBox>(tela, "cmbTipoChave").Text = "CNPJ";
                C<TextBox>(tela, "txbClientIDCielo").Text = "cielo-id";
                C<TextBox>(tela, "txtChavePIXC6Bank").Text = "c6@chave";
                Clicar(tela, "toolGravar");
                // After a successful insert, the form clears itself, credential boxes included.
                Assert.Equal("", Texto(tela, "txbDescricao"));
                Assert.Equal("", Texto(tela, "txbClientIDCielo"));

                // The new code is read from the database, because the form has already been
                // cleared.
                codigo = Convert.ToInt32(Banco.Valor("SELECT Codigo FROM Cliente WHERE Nome = 'PIX Gravado' AND TipoCliente = 'PIX'"));
                Digitar(tela, "txbCodigo", codigo.ToString());
                Assert.Equal("CNPJ", Texto(tela, "cmbTipoChave"));
                Digitar(tela, "txbDescricao", "PIX Regravado");
                C<TextBox>(tela, "txbClientIDCielo").Text = "cielo-id-2";
                Clicar(tela, "toolGravar");
            });
            // The second save updates the record. It writes the description to Apelido, records
            // ADMIN as the last user, and keeps exactly one PIXCredenciais row.
            Assert.Equal(new[] { "Cadastro Realizado com Sucesso!", "Atualização Realizada com Sucesso!" }, mensagens);
            Assert.Equal("PIX Regravado", Banco.Valor("SELECT Apelido FROM Cliente WHERE Codigo = @p0", codigo));
            Assert.Equal("ADMIN", Banco.Valor("SELECT UsuarioUltimaGravacao FROM Cliente WHERE Codigo = @p0", codigo));
            Assert.Equal("CNPJ", Banco.Valor("SELECT TipoChave FROM Cliente WHERE Codigo = @p0", codigo));
            Assert.Equal("cielo-id-2", Banco.Valor("SELECT ClientIDCielo FROM PIXCredenciais WHERE CodPIX = @p0", codigo));
            Assert.Equal("c6@chave", Banco.Valor("SELECT ChavePIXC6Bank FROM PIXCredenciais WHERE CodPIX = @p0", codigo));
            Assert.Equal(1, Banco.Valor("SELECT COUNT(*) FROM PIXCredenciais WHERE CodPIX = @p0", codigo));
        }

        [Fact]
        public void ExcluirPedeConfirmacaoRecusaContaEmUsoERegistraLog()
        {
            int conta = Conta("Banco da Exclusão");
            int emUso = ContaPix("PIX Em Uso", conta);
            int livre = ContaPix("PIX Livre", conta);
            int cliente = Banco.Inserir("INSERT INTO Cliente (Nome, Apelido, TipoCliente) VALUES ('Cliente Comum', 'Cliente Comum', 'CLIENTE')");
            // A ContaReceber row pointing at emUso is what makes its deletion be refused.
            Banco.Valor("INSERT INTO ContaReceber (CodCliente) VALUES (@p0)", emUso);
            // The seven answers line up with the first seven messages. Yes is given to a
            // confirmation, OK to the refusal, and No to the second confirmation, which yields the
            // warning and its OK. Then Yes and OK delete the free record, and the last Yes
            // confirms the final deletion.
            var mensagens = NaTela(tela =>
            {
                Digitar(tela, "txbCodigo", emUso.ToString());
                Clicar(tela, "toolExcluir");
                Clicar(tela, "toolLimpar");
                Digitar(tela, "txbCodigo", livre.ToString());
                Clicar(tela, "toolExcluir");
                // Declining keeps the record on screen.
                Assert.Equal(livre.ToString(), Texto(tela, "txbCodigo"));
                Clicar(tela, "toolExcluir");
                Assert.Equal("", Texto(tela, "txbCodigo"));
                // Another client type's code, typed without leaving the box.
                C<TextBox>(tela, "txbCodigo").Text = cliente.ToString();
                // The form still reports success here, but the count checks below show that this
                // CLIENTE row remains.
                Clicar(tela, "toolExcluir");
            }, DialogResult.Yes, DialogResult.OK, DialogResult.No, DialogResult.OK, DialogResult.Yes, DialogResult.OK, DialogResult.Yes);
            Assert.Equal(new[] { "Deseja realmente excluir?", "Cadastro não pode ser excluido, pois já existe registro!",
                "Deseja realmente excluir?", "Cuidado, você pode perder informações", "Deseja realmente excluir?", "Cadastro Excluido com Sucesso!",
                "Deseja realmente excluir?", "Cadastro Excluido com Sucesso!" }, mensagens);
            Assert.Equal(1, Banco.Valor("SELECT COUNT(*) FROM Cliente WHERE Codigo = @p0", emUso));
            Assert.Equal(0, Banco.Valor("SELECT COUNT(*) FROM Cliente WHERE Codigo = @p0", livre));
            Assert.Equal(1, Banco.Valor("SELECT COUNT(*) FROM Cliente WHERE Codigo = @p0", cliente));
            // Deleting the free record writes a DELETE entry to Log, keyed by its description, the
            // screen name PIX and the ADMIN user.
            Assert.Equal("DELETE", Banco.Valor("SELECT Acao FROM Log WHERE Registro = 'PIX Livre' AND Tela = 'PIX' AND Usuario = 'ADMIN'"));
        }

        [Fact]
        public void LimparTelaLimpaSemPesquisarOQueEstavaDigitado()
        {
            int conta = Conta("Banco Limpeza 1");
            // The second account means "Limpeza" matches two accounts. Leaving the name box would
            // therefore open the search form, which the callback would detect.
            Conta("Banco Limpeza 2");
            int codigo = ContaPix("PIX da Limpeza", conta);
            bool abriuPesquisa = false;
            NaTela(tela =>
            {
                Digitar(tela, "txbCodigo", codigo.ToString());
                var nomeConta = C<TextBox>(tela, "txbNomeConta");
                nomeConta.Focus();
                nomeConta.Text = "Limpeza";
                // Clearing while the name box still has focus must not run its lookup, and
                // abriuPesquisa shows whether it did.
                Clicar(tela, "toolLimpar");
                foreach (string caixa in new[] { "txbCodigo", "txbDescricao", "txbCodConta", "txbNomeConta", "txtChavePIXInter", "txtClientIDC6Bank", "txbChavePrivadaCielo" })
                    Assert.Equal("", Texto(tela, caixa));
                Assert.Equal("0,00", Texto(tela, "txbTaxa"));
                // Clearing also re-enables the code box and resets the rate to 0,00.
                Assert.True(C<TextBox>(tela, "txbCodigo").Enabled);
            }, (Action<Form>)(f => { abriuPesquisa = true; f.Close(); }));
            Assert.False(abriuPesquisa);
        }

        [Fact]
        public void EscLimpaOCodigoDigitadoEFechaATelaVazia()
        {
            bool abertaAposLimpar = false, fechada = false;
            NaTela(tela =>
            {
                var codigo = C<TextBox>(tela, "txbCodigo");
                codigo.Focus();
                codigo.Text = "123";
                // The first Escape empties a typed code and keeps the form open. A second Escape
                // on the empty box closes it.
                Ui.Tecla(codigo, Keys.Escape);
                abertaAposLimpar = !tela.IsDisposed && tela.Visible && codigo.Text == "";
                Ui.Tecla(codigo, Keys.Escape);
                fechada = tela.IsDisposed || !tela.Visible;
            });
            Assert.True(abertaAposLimpar);
            Assert.True(fechada);
        }

        [Fact]
        public void CadAbreOCadastroDeContaBancaria()
        {
            // button16 opens the bank-account registration form. The callback fills in a
            // description and saves it there, and the new account is stored as active.
            var mensagens = NaTela(tela => C<Button>(tela, "button16").PerformClick(), (Action<Form>)(f =>
            {
                Ui.Campo<TextBox>(f, "txbDescricao").Text = "Banco Cadastrado Pelo CAD";
                Ui.Campo<Button>(f, "btnGravar").PerformClick();
            }));
            Assert.Equal(new[] { "Cadastro Realizado com Sucesso!" }, mensagens);
            Assert.Equal("N", Banco.Valor("SELECT Inativo FROM ContaBancaria WHERE Descricao = 'Banco Cadastrado Pelo CAD'"));
        }

        /// <summary>
        /// A lookup box: exact code, part of the description with one and with several hits (the
        /// search dialog), and neither.
        /// </summary>
        static List<string> Pesquisar(string caixa, string codigoCaixa, object codigo, string unica, object codigoDupla2, string dupla, string inexistente)
        {
            return NaTela(tela =>
            {
                // An exact code fills both the code box and the description.
                Digitar(tela, caixa, codigo.ToString());
                Assert.Equal(codigo.ToString(), Texto(tela, codigoCaixa));
                Assert.Equal(unica, Texto(tela, caixa));
                // Dropping the first three characters, for example "Conta Lookup Unica" to "ta
                // Lookup Unica", tests a partial match that still has a single hit.
                Digitar(tela, caixa, unica.Substring(3));
                Assert.Equal(codigo.ToString(), Texto(tela, codigoCaixa));
                Assert.Equal(unica, Texto(tela, caixa));
                // A text that matches two rows opens the search form, where the callback picks
                // codigoDupla2.
                Digitar(tela, caixa, dupla);
                Assert.Equal(codigoDupla2.ToString(), Texto(tela, codigoCaixa));
                // Text with no match clears both boxes. The unknown code 999999 then clears the
                // code box too. These two failures give the two messages the callers expect.
                Digitar(tela, caixa, inexistente);
                Assert.Equal("", Texto(tela, codigoCaixa));
                Assert.Equal("", Texto(tela, caixa));
                Digitar(tela, caixa, "999999");
                Assert.Equal("", Texto(tela, codigoCaixa));
            }, (Action<Form>)(f => Ui.Escolher(f, codigoDupla2)));
        }

        [Fact]
        public void ContaPorCodigoOuDescricao()
        {
            int unica = Conta("Conta Lookup Unica");
            Conta("Conta Lookup Dupla 1");
            int dupla2 = Conta("Conta Lookup Dupla 2");
            Assert.Equal(new[] { "Registro não encontrado!", "Registro Não Encontrado !!!" },
                Pesquisar("txbNomeConta", "txbCodConta", unica, "Conta Lookup Unica", dupla2, "Lookup Dupla", "Nenhuma Conta Assim"));
        }

        [Fact]
        public void FornecedorPorCodigoOuNome()
        {
            int unico = Fornecedor("Forn Lookup Unico");
            Fornecedor("Forn Lookup Duplo 1");
            int duplo2 = Fornecedor("Forn Lookup Duplo 2");
            Assert.Equal(new[] { "Registro não encontrado!", "Registro Não Encontrado !!!" },
                Pesquisar("txbFornecedor", "txbCodFornecedor", unico, "Forn Lookup Unico", duplo2, "Lookup Duplo", "Nenhum Fornecedor Assim"));
        }

        [Fact]
        public void PlanoDeContasPorCodigoOuDescricaoSoAnalitico()
        {
            Plano("91010100001", "Plano Lookup Unico");
            Plano("91010100002", "Plano Lookup Duplo 1");
            Plano("91010100003", "Plano Lookup Duplo 2");
            // The row coded 91010100000 is passed as the no-match input. A description search must
            // skip it even though its description matches.
            Plano("91010100000", "Plano Lookup Sintetico");
            Assert.Equal(new[] { "Registro não encontrado!", "Registro Não Encontrado !!!" },
                Pesquisar("txbDescricaoPlanoContas", "txbCodPlanoContas", "91010100001", "Plano Lookup Unico", "91010100003", "Lookup Duplo", "Lookup Sintetico"));
        }

        [Fact]
        public void CentroDeCustoPorCodigoOuDescricao()
        {
            int unico = CentroCusto("Centro Lookup Unico");
            CentroCusto("Centro Lookup Duplo 1");
            int duplo2 = CentroCusto("Centro Lookup Duplo 2");
            Assert.Equal(new[] { "Registro não encontrado!", "Registro Não Encontrado !!!" },
                Pesquisar("txbDescricaoCentroCusto", "txbCodCentroCusto", unico, "Centro Lookup Unico", duplo2, "Lookup Duplo", "Nenhum Centro Assim"));
        }

        [Fact]
        public void TaxaEmBrancoViraZero()
        {
            NaTela(tela =>
            {
                // A blank rate is shown as 0,00 after leaving the box.
                Digitar(tela, "txbTaxa", "");
                Assert.Equal("0,00", Texto(tela, "txbTaxa"));
            });
        }

        [Fact]
        public void ArquivosDoInterEDoC6SaoEscolhidosEGravadosECancelarMantemOsAnteriores()
        {
            int conta = Conta("Banco dos Arquivos");
            string[] caixas = { "txtArquivoChavePrivadaInter", "txtArquivoCertificadoInter", "txtArquivoChavePrivadaC6Bank", "txtArquivoCertificadoC6Bank" };
            // Real files in the temp folder give the file dialog existing paths to return.
            string[] arquivos = new[] { "inter.key", "inter.cer", "c6.key", "c6.cer" }.Select(nome => Path.Combine(Path.GetTempPath(), "teste-" + nome)).ToArray();
            foreach (string arquivo in arquivos) File.WriteAllText(arquivo, arquivo);
            // Builds a callback that picks arquivos[n] in the file dialog. Together with cancelar,
            // this gives one answer per button click, six in all.
            Action<Form> Escolher(int n) => f => Ui.EscolherArquivo(f, arquivos[n]);
            Action<Form> cancelar = f => f.Close();
            var mensagens = NaTela(tela =>
            {
                Digitar(tela, "txbDescricao", "PIX dos Arquivos");
                Digitar(tela, "txbNomeConta", conta.ToString());
                foreach (var (aba, chave, certificado) in new[] { ("tabPage11", "btnArquivoChavePrivadaInter", "btnArquivoCertificadoInter"), ("tabPage2", "btnArquivoChavePrivadaC6Bank", "btnArquivoCertificadoC6Bank") })
                {
                    C<TabControl>(tela, "tabControl5").SelectedTab = C<TabPage>(tela, aba);
                    // Processes pending messages so that the tab switch takes effect before its
                    // buttons are clicked.
                    Application.DoEvents();
                    C<Button>(tela, chave).PerformClick();
                    C<Button>(tela, certificado).PerformClick();
                    // The third click is answered by cancelar, and the path chosen earlier must
                    // stay in the box.
                    C<Button>(tela, chave).PerformClick();
                }
                Assert.Equal(arquivos, caixas.Select(caixa => Texto(tela, caixa)));
                Clicar(tela, "toolGravar");
            }, Escolher(0), Escolher(1), cancelar, Escolher(2), Escolher(3), cancelar);
            Assert.Equal(new[] { "Cadastro Realizado com Sucesso!" }, mensagens);
            // The saved columns must hold the chosen paths. The path from
            // txtArquivoChavePrivadaInter is stored in ArquivoChavePrimariaInter.
            Assert.Equal(arquivos, new[] { "ArquivoChavePrimariaInter", "ArquivoCertificadoInter", "ArquivoChavePrivadaC6Bank", "ArquivoCertificadoC6Bank" }.Select(coluna =>
                Banco.Valor("SELECT P." + coluna + " FROM PIXCredenciais P JOIN Cliente C ON C.Codigo = P.CodPIX WHERE C.Nome = 'PIX dos Arquivos'")));
        }
    }
}
