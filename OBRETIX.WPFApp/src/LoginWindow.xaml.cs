/*
 * Runs the login window. On load it restores the remembered options, asks the factory for the
 * latest released version, and then shows either an update panel or the login panel. The login
 * button sends the username, password, account subdomain and verification code to the factory and
 * reacts to the returned status. The loading, login, two-step, update, register and first-login
 * grids share one window, and the handlers move between steps by switching their Visibility. A
 * successful login sets IsLoggedIn and the training-mode switch before closing. The update path
 * downloads an installer, starts it and closes without logging in. A window-procedure hook limits
 * the maximized size to the monitor's working area.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using OBRETIX.BetfairAPI.TO;
using WT.Util;
using OBRETIX.WPFApp.Strings;

namespace OBRETIX.WPFApp
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Set to true only in the Success branch of loginButton_Click, just before Close.
        /// Window_Loaded resets it to false. Every other way the window closes, such as the close
        /// button or a finished update download, leaves it false, so IsLoggedIn reports whether
        /// this window ended with a login.
        /// </summary>
        private bool isLoggedIn;
        /// <summary>
        /// Shared application object. It supplies the user options read and written here, the
        /// status object used as DataContext, the version check, the Login call and the logger that
        /// every catch block writes to.
        /// </summary>
        private Core.Factory wtFactory;
        /// <summary>
        /// Practice choice passed in by the caller. It is mirrored into Tag and, on a successful
        /// login, combined with PracticeModeExclusive into the global training-mode switch.
        /// </summary>
        private bool isPracticeModeActive;
        private string loggedError;
        /// <summary>
        /// Set by Window_Loaded only when the server version differs, and read by
        /// updateButton_Click. If the update panel was never filled it stays null, and the Uri
        /// constructor there throws into that handler's catch, which logs it.
        /// </summary>
        private string downloadUrl;
        /// <summary>
        /// Full path of the downloaded installer. updateButton_Click writes it before the download
        /// starts and OnDownloadComplete reads it to launch the file, so the two must run in that
        /// order.
        /// </summary>
        private string tempPath;
        /// <summary>
        /// Keyed by an English country name, with the localized display text as the value. The list
        /// box shows and sorts by the value, and both the key-press search and the selection label
        /// use the value, never the key.
        /// </summary>
        private Dictionary<string, string> countries;
        /// <summary>
        /// Maps each login error code to six strings: a title and a message in English, then in
        /// Portuguese, then in Spanish. For language n, index 2n is the title and 2n+1 the message;
        /// for example, index 4 is the Spanish title.
        /// </summary>
        private Dictionary<string, string[]> loginErrors;
        /// <summary>
        /// When true, Window_Loaded writes the Login_56 and Login_55 texts into the message area
        /// after the loading panel closes.
        /// </summary>
        private bool sessionLost;

        /// <summary>
        /// Builds the controls, stores the arguments and fills the two lookup tables; no network
        /// work happens until Window_Loaded. sessionLost defaults to false, so callers that open
        /// the window normally need not pass it.
        /// </summary>
        public LoginWindow(Core.Factory wtFactory, bool isPracticeModeActive, bool sessionLost = false)
        {
            this.InitializeComponent();

            // The native window handle does not exist yet while the constructor runs. The hook
            // that needs it is therefore attached in win_SourceInitialized, which WPF raises once
            // the handle is created and before the window is first shown.
            this.SourceInitialized += new EventHandler(this.win_SourceInitialized);

            this.wtFactory = wtFactory;
            this.isPracticeModeActive = isPracticeModeActive;
            // Tag holds the practice flag as the string "1" or "0", not as a bool, so anything
            // reading Tag must compare against these two strings.
            this.Tag = this.isPracticeModeActive ? "1" : "0";
            this.sessionLost = sessionLost;

            this.loggedError = string.Empty;

            // The collection initializer calls Add for each pair, so a repeated English key would
            // throw ArgumentException here and the window would not be built. Adding a country
            // therefore needs a key not already present.
            this.countries = new Dictionary<string, string>
            {
                { "Afghanistan", Strings.Strings.Home_106 },
                { "Albania", Strings.Strings.Home_107 },
                { "Algeria", Strings.Strings.Home_108 },
                { "American Samoa", Strings.Strings.Home_109 },
                { "Andorra", Strings.Strings.Home_110 },
                { "Angola", Strings.Strings.Home_111 },
                { "Anguilla", Strings.Strings.Home_112 },
                { "Antarctica", Strings.Strings.Home_113 },
                { "Antigua And Barbuda", Strings.Strings.Home_114 },
                { "Argentina", Strings.Strings.Home_115 },
                { "Armenia", Strings.Strings.Home_116 },
                { "Aruba", Strings.Strings.Home_117 },
                { "Australia", Strings.Strings.Home_118 },
                { "Austria", Strings.Strings.Home_119 },
                { "Azerbaijan", Strings.Strings.Home_120 },
                { "Bahamas", Strings.Strings.Home_121 },
                { "Bahrain", Strings.Strings.Home_122 },
                { "Bangladesh", Strings.Strings.Home_123 },
                { "Barbados", Strings.Strings.Home_124 },
                { "Belarus", Strings.Strings.Home_125 },
                { "Belgium", Strings.Strings.Home_126 },
                { "Belize", Strings.Strings.Home_127 },
                { "Benin", Strings.Strings.Home_128 },
                { "Bermuda", Strings.Strings.Home_129 },
                { "Bhutan", Strings.Strings.Home_130 },
                { "Bolivia", Strings.Strings.Home_131 },
                { "Bosnia And Herzegovina", Strings.Strings.Home_132 },
                { "Botswana", Strings.Strings.Home_133 },
                { "Bouvet Island", Strings.Strings.Home_134 },
                { "Brazil", Strings.Strings.Home_135 },
                { "British Indian Ocean Territory", Strings.Strings.Home_136 },
                { "Brunei Darussalam", Strings.Strings.Home_137 },
                { "Bulgaria", Strings.Strings.Home_138 },
                { "Burkina Faso", Strings.Strings.Home_139 },
                { "Burundi", Strings.Strings.Home_140 },
                { "Cambodia", Strings.Strings.Home_141 },
                { "Cameroon", Strings.Strings.Home_142 },
                { "Canada", Strings.Strings.Home_143 },
                { "Cape Verde", Strings.Strings.Home_144 },
                { "Cayman Islands", Strings.Strings.Home_145 },
                { "Central African Republic", Strings.Strings.Home_146 },
                { "Chad", Strings.Strings.Home_147 },
                { "Chile", Strings.Strings.Home_148 },
                { "China", Strings.Strings.Home_149 },
                { "Christmas Island", Strings.Strings.Home_150 },
                { "Cocos (keeling) Islands", Strings.Strings.Home_151 },
                { "Colombia", Strings.Strings.Home_152 },
                { "Comoros", Strings.Strings.Home_153 },
                { "Congo", Strings.Strings.Home_154 },
                { "Congo, The Democratic Republic Of The", Strings.Strings.Home_155 },
                { "Cook Islands", Strings.Strings.Home_156 },
                { "Costa Rica", Strings.Strings.Home_157 },
                { "Cote D'ivoire", Strings.Strings.Home_158 },
                { "Croatia", Strings.Strings.Home_159 },
                { "Cuba", Strings.Strings.Home_160 },
                { "Cyprus", Strings.Strings.Home_161 },
                { "Czech Republic", Strings.Strings.Home_162 },
                { "Denmark", Strings.Strings.Home_163 },
                { "Djibouti", Strings.Strings.Home_164 },
                { "Dominica", Strings.Strings.Home_165 },
                { "Dominican Republic", Strings.Strings.Home_166 },
                { "East Timor", Strings.Strings.Home_167 },
                { "Ecuador", Strings.Strings.Home_168 },
                { "Egypt", Strings.Strings.Home_169 },
                { "El Salvador", Strings.Strings.Home_170 },
                { "Equatorial Guinea", Strings.Strings.Home_171 },
                { "Eritrea", Strings.Strings.Home_172 },
                { "Estonia", Strings.Strings.Home_173 },
                { "Ethiopia", Strings.Strings.Home_174 },
                { "Falkland Islands (malvinas)", Strings.Strings.Home_175 },
                { "Faroe Islands", Strings.Strings.Home_176 },
                { "Fiji", Strings.Strings.Home_177 },
                { "Finland", Strings.Strings.Home_178 },
                { "France", Strings.Strings.Home_179 },
                { "French Guiana", Strings.Strings.Home_180 },
                { "French Polynesia", Strings.Strings.Home_181 },
                { "French Southern Territories", Strings.Strings.Home_182 },
                { "Gabon", Strings.Strings.Home_183 },
                { "Gambia", Strings.Strings.Home_184 },
                { "Georgia", Strings.Strings.Home_185 },
                { "Germany", Strings.Strings.Home_186 },
                { "Ghana", Strings.Strings.Home_187 },
                { "Gibraltar", Strings.Strings.Home_188 },
                { "Greece", Strings.Strings.Home_189 },
                { "Greenland", Strings.Strings.Home_190 },
                { "Grenada", Strings.Strings.Home_191 },
                { "Guadeloupe", Strings.Strings.Home_192 },
                { "Guam", Strings.Strings.Home_193 },
                { "Guatemala", Strings.Strings.Home_194 },
                { "Guinea", Strings.Strings.Home_195 },
                { "Guinea-bissau", Strings.Strings.Home_196 },
                { "Guyana", Strings.Strings.Home_197 },
                { "Haiti", Strings.Strings.Home_198 },
                { "Heard Island And Mcdonald Islands", Strings.Strings.Home_199 },
                { "Holy See (vatican City State)", Strings.Strings.Home_200 },
                { "Honduras", Strings.Strings.Home_201 },
                { "Hong Kong", Strings.Strings.Home_202 },
                { "Hungary", Strings.Strings.Home_203 },
                { "Iceland", Strings.Strings.Home_204 },
                { "India", Strings.Strings.Home_205 },
                { "Indonesia", Strings.Strings.Home_206 },
                { "Iran, Islamic Republic Of", Strings.Strings.Home_207 },
                { "Iraq", Strings.Strings.Home_208 },
                { "Ireland", Strings.Strings.Home_209 },
                { "Israel", Strings.Strings.Home_210 },
                { "Italy", Strings.Strings.Home_211 },
                { "Jamaica", Strings.Strings.Home_212 },
                { "Japan", Strings.Strings.Home_213 },
                { "Jordan", Strings.Strings.Home_214 },
                { "Kazakstan", Strings.Strings.Home_215 },
                { "Kenya", Strings.Strings.Home_216 },
                { "Kiribati", Strings.Strings.Home_217 },
                { "Korea, Democratic People's Republic Of", Strings.Strings.Home_218 },
                { "Korea, Republic Of", Strings.Strings.Home_219 },
                { "Kosovo", Strings.Strings.Home_220 },
                { "Kuwait", Strings.Strings.Home_221 },
                { "Kyrgyzstan", Strings.Strings.Home_222 },
                { "Lao People's Democratic Republic", Strings.Strings.Home_223 },
                { "Latvia", Strings.Strings.Home_224 },
                { "Lebanon", Strings.Strings.Home_225 },
                { "Lesotho", Strings.Strings.Home_226 },
                { "Liberia", Strings.Strings.Home_227 },
                { "Libyan Arab Jamahiriya", Strings.Strings.Home_228 },
                { "Liechtenstein", Strings.Strings.Home_229 },
                { "Lithuania", Strings.Strings.Home_230 },
                { "Luxembourg", Strings.Strings.Home_231 },
                { "Macau", Strings.Strings.Home_232 },
                { "Macedonia, The Former Yugoslav Republic Of", Strings.Strings.Home_233 },
                { "Madagascar", Strings.Strings.Home_234 },
                { "Malawi", Strings.Strings.Home_235 },
                { "Malaysia", Strings.Strings.Home_236 },
                { "Maldives", Strings.Strings.Home_237 },
                { "Mali", Strings.Strings.Home_238 },
                { "Malta", Strings.Strings.Home_239 },
                { "Marshall Islands", Strings.Strings.Home_240 },
                { "Martinique", Strings.Strings.Home_241 },
                { "Mauritania", Strings.Strings.Home_242 },
                { "Mauritius", Strings.Strings.Home_243 },
                { "Mayotte", Strings.Strings.Home_244 },
                { "Mexico", Strings.Strings.Home_245 },
                { "Micronesia, Federated States Of", Strings.Strings.Home_246 },
                { "Moldova, Republic Of", Strings.Strings.Home_247 },
                { "Monaco", Strings.Strings.Home_248 },
                { "Mongolia", Strings.Strings.Home_249 },
                { "Montserrat", Strings.Strings.Home_250 },
                { "Montenegro", Strings.Strings.Home_251 },
                { "Morocco", Strings.Strings.Home_252 },
                { "Mozambique", Strings.Strings.Home_253 },
                { "Myanmar", Strings.Strings.Home_254 },
                { "Namibia", Strings.Strings.Home_255 },
                { "Nauru", Strings.Strings.Home_256 },
                { "Nepal", Strings.Strings.Home_257 },
                { "Netherlands", Strings.Strings.Home_258 },
                { "Netherlands Antilles", Strings.Strings.Home_259 },
                { "New Caledonia", Strings.Strings.Home_260 },
                { "New Zealand", Strings.Strings.Home_261 },
                { "Nicaragua", Strings.Strings.Home_262 },
                { "Niger", Strings.Strings.Home_263 },
                { "Nigeria", Strings.Strings.Home_264 },
                { "Niue", Strings.Strings.Home_265 },
                { "Norfolk Island", Strings.Strings.Home_266 },
                { "Northern Mariana Islands", Strings.Strings.Home_267 },
                { "Norway", Strings.Strings.Home_268 },
                { "Oman", Strings.Strings.Home_269 },
                { "Pakistan", Strings.Strings.Home_270 },
                { "Palau", Strings.Strings.Home_271 },
                { "Palestinian Territory, Occupied", Strings.Strings.Home_272 },
                { "Panama", Strings.Strings.Home_273 },
                { "Papua New Guinea", Strings.Strings.Home_274 },
                { "Paraguay", Strings.Strings.Home_275 },
                { "Peru", Strings.Strings.Home_276 },
                { "Philippines", Strings.Strings.Home_277 },
                { "Pitcairn", Strings.Strings.Home_278 },
                { "Poland", Strings.Strings.Home_279 },
                { "Portugal", Strings.Strings.Home_280 },
                { "Puerto Rico", Strings.Strings.Home_281 },
                { "Qatar", Strings.Strings.Home_282 },
                { "Reunion", Strings.Strings.Home_283 },
                { "Romania", Strings.Strings.Home_284 },
                { "Russian Federation", Strings.Strings.Home_285 },
                { "Rwanda", Strings.Strings.Home_286 },
                { "Saint Helena", Strings.Strings.Home_287 },
                { "Saint Kitts And Nevis", Strings.Strings.Home_288 },
                { "Saint Lucia", Strings.Strings.Home_289 },
                { "Saint Pierre And Miquelon", Strings.Strings.Home_290 },
                { "Saint Vincent And The Grenadines", Strings.Strings.Home_291 },
                { "Samoa", Strings.Strings.Home_292 },
                { "San Marino", Strings.Strings.Home_293 },
                { "Sao Tome And Principe", Strings.Strings.Home_294 },
                { "Saudi Arabia", Strings.Strings.Home_295 },
                { "Senegal", Strings.Strings.Home_296 },
                { "Serbia", Strings.Strings.Home_297 },
                { "Seychelles", Strings.Strings.Home_298 },
                { "Sierra Leone", Strings.Strings.Home_299 },
                { "Singapore", Strings.Strings.Home_300 },
                { "Slovakia", Strings.Strings.Home_301 },
                { "Slovenia", Strings.Strings.Home_302 },
                { "Solomon Islands", Strings.Strings.Home_303 },
                { "Somalia", Strings.Strings.Home_304 },
                { "South Africa", Strings.Strings.Home_305 },
                { "South Georgia And The South Sandwich Islands", Strings.Strings.Home_306 },
                { "Spain", Strings.Strings.Home_307 },
                { "Sri Lanka", Strings.Strings.Home_308 },
                { "Sudan", Strings.Strings.Home_309 },
                { "Suriname", Strings.Strings.Home_310 },
                { "Svalbard And Jan Mayen", Strings.Strings.Home_311 },
                { "Swaziland", Strings.Strings.Home_312 },
                { "Sweden", Strings.Strings.Home_313 },
                { "Switzerland", Strings.Strings.Home_314 },
                { "Syrian Arab Republic", Strings.Strings.Home_315 },
                { "Taiwan, Province Of China", Strings.Strings.Home_316 },
                { "Tajikistan", Strings.Strings.Home_317 },
                { "Tanzania, United Republic Of", Strings.Strings.Home_318 },
                { "Thailand", Strings.Strings.Home_319 },
                { "Togo", Strings.Strings.Home_320 },
                { "Tokelau", Strings.Strings.Home_321 },
                { "Tonga", Strings.Strings.Home_322 },
                { "Trinidad And Tobago", Strings.Strings.Home_323 },
                { "Tunisia", Strings.Strings.Home_324 },
                { "Turkey", Strings.Strings.Home_325 },
                { "Turkmenistan", Strings.Strings.Home_326 },
                { "Turks And Caicos Islands", Strings.Strings.Home_327 },
                { "Tuvalu", Strings.Strings.Home_328 },
                { "Uganda", Strings.Strings.Home_329 },
                { "Ukraine", Strings.Strings.Home_330 },
                { "United Arab Emirates", Strings.Strings.Home_331 },
                { "United Kingdom", Strings.Strings.Home_332 },
                { "United States", Strings.Strings.Home_333 },
                { "United States Minor Outlying Islands", Strings.Strings.Home_334 },
                { "Uruguay", Strings.Strings.Home_335 },
                { "Uzbekistan", Strings.Strings.Home_336 },
                { "Vanuatu", Strings.Strings.Home_337 },
                { "Venezuela", Strings.Strings.Home_338 },
                { "Viet Nam", Strings.Strings.Home_339 },
                { "Virgin Islands, British", Strings.Strings.Home_340 },
                { "Virgin Islands, U.s.", Strings.Strings.Home_341 },
                { "Wallis And Futuna", Strings.Strings.Home_342 },
                { "Western Sahara", Strings.Strings.Home_343 },
                { "Yemen", Strings.Strings.Home_344 },
                { "Zambia", Strings.Strings.Home_345 },
                { "Zimbabwe", Strings.Strings.Home_346 }
            };

            // OrderBy sorts by the localized value, so the order follows the current language
            // rather than the English keys. The query is evaluated by the list box, and each item
            // is a KeyValuePair<string, string>, which the selection and key-down handlers cast
            // to.
            this.countryListBox.ItemsSource = this.countries.OrderBy(l => l.Value);

            this.loginErrors = new Dictionary<string, string[]>();

            // Add throws on a repeated key, so each error code can appear only once in this table.
            // Each array must keep exactly six strings in the title/message,
            // English/Portuguese/Spanish order so that index arithmetic on it stays valid.
            this.loginErrors.Add("ACCOUNT_ALREADY_LOCKED", new string[] { "Unable to login.", "Your account might be locked. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "A sua conta pode estar bloqueada. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Su cuenta podrá estar bloqueada. Para más información visite www.betfair.com"});

            this.loginErrors.Add("ACCOUNT_NOW_LOCKED", new string[] { "Unable to login.", "Your account might be locked. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "A sua conta pode estar bloqueada. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Su cuenta podrá estar bloqueada. Para más información visite www.betfair.com" });

            this.loginErrors.Add("ACCOUNT_PENDING_PASSWORD_CHANGE", new string[] { "Login Restricted", "Please redefine your password. For more info https://identitysso.betfair.com/view/recoverpassword",
                                                                          "Login restringido", "Por favor, redefina a sua password. Para mais informação visite https://identitysso.betfair.com/view/recoverpassword",
                                                                          "Login restringido", "Por favor, redefina su contraseña. Para más información visite https://identitysso.betfair.com/view/recovercontraseña" });

            this.loginErrors.Add("AGENT_CLIENT_MASTER", new string[] { "Unable to login.", "Can’t login using this type of Betfair client master account. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Não foi possível fazer o login usando esta conta master Betfair. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "No fue posible hacer login utilizando a esta cuenta master Betfair. Para más información visite www.betfair.com" });

            this.loginErrors.Add("AGENT_CLIENT_MASTER_SUSPENDED", new string[] { "Unable to login.", "Can’t login using this type of Betfair client master account. Access suspended. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Não foi possível fazer o login usando esta conta master Betfair. Acesso suspenso. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "No fue posible hacer login utilizando esta cuenta master Betfair. Acceso suspenso. Para más información visite www.betfair.com" });

            this.loginErrors.Add("AUTHORIZED_ONLY_FOR_DOMAIN_ES", new string[] { "Unable to login.", "Access restricted. Can only login in Spain. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Acesso restringido. Apenas pode fazer login em Espanha. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Acceso restringido. Solo puede hacer login en España. Para más información visite www.betfair.com" });

            this.loginErrors.Add("BETTING_RESTRICTED_LOCATION", new string[] { "Unable to login.", "Access restricted in your location. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Acesso restringido na sua localização. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Acceso restringido en su localización. Para más información visite www.betfair.com" });

            this.loginErrors.Add("CERT_AUTH_REQUIRED", new string[] { "Unable to login.", "Missing authentication certificate. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Certificado de autenticação em falta. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Certificado de autenticación en falta. Para más información visite www.betfair.com" });

            this.loginErrors.Add("CHANGE_PASSWORD_REQUIRED", new string[] { "Login Restricted", "Required to change your password. For more info www.betfair.com",
                                                                          "Login restringido", "É necessário mudar a sua password. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "Es necesario cambiar su contraseña. Para más información visite www.betfair.com" });

            this.loginErrors.Add("CLOSED", new string[] { "Unable to login.", "Your account is closed. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "A sua conta está fechada. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Su cuenta está cerrada. Para más información visite www.betfair.com" });

            this.loginErrors.Add("DANISH_AUTHORIZATION_REQUIRED", new string[] { "Login Restricted", "Danish authorization required. For more info www.betfair.com",
                                                                          "Login restringido", "Necessária autorização dinamarquesa. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "Es necesaria una autorización dinamarquesa. Para más información visite www.betfair.com" });

            this.loginErrors.Add("DENMARK_MIGRATION_REQUIRED", new string[] { "Login Restricted", "Denmark migration required. For more info www.betfair.com",
                                                                          "Login restringido", "Necessária migração dinamarquesa. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "Es necesaria la migración dinamarquesa. Para más información visite www.betfair.com" });

            this.loginErrors.Add("DUPLICATE_CARDS", new string[] { "Unable to login.", "Same card registered in another account. Account closed. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "O mesmo cartão está registado noutra conta. Conta fechada. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "La misma tarjeta ya está registrada en otra cuenta. Cuenta cerrada. Para más información visite www.betfair.com" });

            this.loginErrors.Add("FORBIDDEN", new string[] { "Unable to login.", "Access forbidden. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Acesso proibido. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Acceso prohibido. Para más información visite www.betfair.com" });

            this.loginErrors.Add("INPUT_VALIDATION_ERROR", new string[] { "Unable to login.", "Input invalid characters. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Contém caracteres inválidos. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Contiene caracteres no válidos. Para más información visite www.betfair.com" });

            this.loginErrors.Add("INVALID_CONNECTIVITY_TO_REGULATOR", new string[] { "Unable to login.", "Regulator cannot be accessed. Try again later. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Não foi possível aceder ao regulador. Tente novamente mais tarde. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "No fue posible acceder al regulador. Vuelva a intentarlo más tarde. Para más información visite www.betfair.com" });

            this.loginErrors.Add("INVALID_CONNECTIVITY_TO_REGULATOR_DK", new string[] { "Unable to login.", "Danish regulator cannot be accessed. Try again later. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Não foi possível aceder ao regulador dinamarquês. Tente mais tarde. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "No fue posible acceder al regulador dinamarqués. Vuelva a intentarlo más tarde. Para más información visite www.betfair.com" });

            this.loginErrors.Add("INVALID_CONNECTIVITY_TO_REGULATOR_IT", new string[] { "Unable to login.", "Italian regulator cannot be accessed. Try again later. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Não foi possível aceder ao regulador italiano. Tente mais tarde. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "No fue posible acceder al regulador italiano. Vuelva a intentarlo más tarde. Para más información visite www.betfair.com" });

            this.loginErrors.Add("INVALID_PIN", new string[] { "Unable to login.", "Invalid PIN. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "PIN inválido. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "PIN inválido. Para más información visite www.betfair.com" });

            this.loginErrors.Add("INVALID_PIN_LOGIN_REQUEST", new string[] { "Unable to login.", "Invalid PIN. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "PIN inválido. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "PIN inválido. Para más información visite www.betfair.com" });

            this.loginErrors.Add("INVALID_USERNAME_OR_PASSWORD", new string[] { "Unable to login.", "Please verify username or password.",
                                                                          "Não foi possível efetuar o login.", "Por favor, confirme o seu username e a password.",
                                                                          "No fue posible hacer login.", "Por favor, confirme su nombre de usuario y contraseña." });

            this.loginErrors.Add("ITALIAN_CONTRACT_ACCEPTANCE_REQUIRED", new string[] { "Login Restricted", "Must accept latest Italian contract version. For more info www.betfair.com",
                                                                          "Login restringido", "Necessário aceitar a versão mais recente do contrato italiano. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "Es necesario aceptar la versión más reciente del contrato italiano. Para más información visite www.betfair.com" });

            this.loginErrors.Add("ITALY_MIGRATION_REQUIRED", new string[] { "Login Restricted", "Italian migration required. For more info www.betfair.com",
                                                                          "Login restringido", "Necessária a migração para Itália. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "Es necesaria la migración para Italia. Para más información visite www.betfair.com" });

            this.loginErrors.Add("KYC_SUSPEND", new string[] { "Limited access", "Please complete the Identity Verification Process on www.betfair.com",
                                                                          "Acesso limitado", "Complete o Processo de Verificação de Identidade em www.betfair.com",
                                                                          "Acceso limitado", "Complete el Proceso de Verificación de Identidad en www.betfair.com" });

            this.loginErrors.Add("NO_SESSION", new string[] { "Unable to login.", "No session. Try again. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Sem sessão iniciada. Tente novamente. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Sin sesión iniciada. Vuelva a intentarlo. Para más información visite www.betfair.com" });

            this.loginErrors.Add("NOT_AUTHORIZED_BY_REGULATOR", new string[] { "Unable to login.", "Access restricted by your regulator. For more info contact your regulator.",
                                                                          "Não foi possível efetuar o login.", "Acesso restringido pelo seu regulador. Para mais informação contacte o regulador.",
                                                                          "No fue posible hacer login.", "Acceso restringido por su regulador. Para más información contacte el regulador. " });

            this.loginErrors.Add("NOT_AUTHORIZED_BY_REGULATOR_DK", new string[] { "Unable to login.", "Access restricted by Danish regulator. For more info contact your regulator.",
                                                                          "Não foi possível efetuar o login.", "Acesso restringido pelo regulador dinamarquês. Para mais informação contacte o regulador.",
                                                                          "No fue posible hacer login.", "Acceso restringido por el regulador dinamarqués. Para más información contacte el regulador. " });

            this.loginErrors.Add("NOT_AUTHORIZED_BY_REGULATOR_IT", new string[] { "Unable to login.", "Access restricted by Italian regulator. For more info contact your regulator.",
                                                                          "Não foi possível efetuar o login.", "Acesso restringido pelo regulador dinamarquês. Para mais informação contacte o regulador.",
                                                                          "No fue posible hacer login.", "Acceso restringido por el regulador dinamarqués. Para más información contacte el regulador." });

            this.loginErrors.Add("NOT_AUTHORIZED_FOR_DOMAIN_COM", new string[] { "Unable to login.", "Access restricted in .COM domain. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Acesso restringido no domínio .COM. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Acceso restringido en el dominio .COM. Para más información visite www.betfair.com" });

            this.loginErrors.Add("NOT_AUTHORIZED_FOR_DOMAIN_ES", new string[] { "Unable to login.", "Access restricted in .ES domain. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Acesso restringido no domínio .ES. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Acceso restringido en el dominio .ES. Para más información visite www.betfair.com" });

            this.loginErrors.Add("NOT_AUTHORIZED_FOR_DOMAIN_IT", new string[] { "Unable to login.", "Access restricted in .IT domain. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Acesso restringido no domínio .IT. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Acceso restringido en el dominio .IT. Para más información visite www.betfair.com" });

            this.loginErrors.Add("PENDING_AUTH", new string[] { "Login Restricted", "Pending authentication. For more info www.betfair.com",
                                                                          "Login restringido", "Autenticação pendente. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "Autenticación pendiente. Para más información visite www.betfair.com" });

            this.loginErrors.Add("PERSONAL_MESSAGE_REQUIRED", new string[] { "Login Restricted", "Please check your personal message on www.betfair.com",
                                                                          "Login restringido", "Verifique a sua mensagem pessoal em www.betfair.com",
                                                                          "Login restringido", "Verifique su mensaje personal en www.betfair.com" });

            this.loginErrors.Add("PIN_DELETED_ON_FAILED_COUNT_EXCEEDED", new string[] { "Unable to login.", "Invalid PIN. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "PIN inválido. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "PIN inválido. Para más información visite www.betfair.com" });

            this.loginErrors.Add("SECURITY_QUESTION_WRONG_3X", new string[] { "Limited access", "Failed security question 3 times. For more info www.betfair.com",
                                                                          "Acesso limitado", "Falhou a pergunta de segurança 3 vezes. Para mais informação visite www.betfair.com",
                                                                          "Acceso limitado", "Falló la pregunta de seguridad 3 veces. Para más información visite www.betfair.com" });

            this.loginErrors.Add("SECURITY_RESTRICTED_LOCATION", new string[] { "Unable to login.", "Access restricted due to security concerns. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "Acesso restringido por razões de segurança. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Acceso restringido por motivos de seguridad. Para más información visite www.betfair.com" });

            this.loginErrors.Add("SELF_EXCLUDED", new string[] { "Unable to login.", "Your account has been self excluded. For more info www.betfair.com",
                                                                          "Não foi possível efetuar o login.", "A sua conta foi autoexcluída. Para mais informação visite www.betfair.com",
                                                                          "No fue posible hacer login.", "Su cuenta fue autoexcluida. Para más información visite www.betfair.com" });

            this.loginErrors.Add("SPAIN_MIGRATION_REQUIRED", new string[] { "Login Restricted", "Spanish migration required. For more info www.betfair.com",
                                                                          "Login restringido", "Necessária a migração para Espanha. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "Es necesaria la migración para España. Para más información visite www.betfair.com" });

            this.loginErrors.Add("SPANISH_TERMS_ACCEPTANCE_REQUIRED", new string[] { "Login Restricted", "Must accept latest Spanish contract version. For more info www.betfair.com",
                                                                          "Login restringido", "Necessário aceitar a nova versão do contrato espanhol. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "Es necesario aceptar a la nueva versión del contrato español. Para más información visite www.betfair.com" });

            this.loginErrors.Add("SUSPENDED", new string[] { "Limited access", "Your account is suspended. For more info www.betfair.com",
                                                                          "Acesso limitado", "A sua conta está suspensa. Para mais informação visite www.betfair.com",
                                                                          "Acceso limitado", "Su cuenta está suspensa. Para más información visite www.betfair.com" });

            this.loginErrors.Add("TELBET_TERMS_CONDITIONS_NA", new string[] { "Unable to login.", "Telbet terms and conditions rejected. For more info www.betfair.com",
                                                                          "Login restringido", "Termos e condições Telbet rejeitados. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "Términos y condiciones Telbet rechazados. Para más información visite www.betfair.com" });

            // The twenty-minute wait exists only in the displayed text; nothing in this class
            // times or enforces it.
            this.loginErrors.Add("TEMPORARY_BAN_TOO_MANY_REQUEST", new string[] { "Limited access", "The limit for successful login was exceeded. Try new login in 20min.",
                                                                          "Acesso limitado", "O limite para login bem-sucedido foi excedido. Tente novamente dentro de 20min.",
                                                                          "Acceso limitado", "El límite para login exitoso fue superado. Vuelva a intentarlo en 20min." });

            this.loginErrors.Add("TRADING_MASTER", new string[] { "Unable to login.", "Can’t login using this type of Betfair trading master account. For more info www.betfair.com",
                                                                          "Login restringido", "Não foi possível fazer o login usando esta conta Betfair master. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "No fue posible hacer login utilizando a esta cuenta Betfair master. Para más información visite www.betfair.com" });

            this.loginErrors.Add("TRADING_MASTER_SUSPENDED", new string[] { "Unable to login.", "Can’t login using this type of Betfair trading master account. Access suspended. For more info www.betfair.com",
                                                                          "Login restringido", "Não foi possível fazer o login com esta conta Betfair master. Acesso suspenso. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "No fue posible hacer login con esta cuenta Betfair master. Acceso suspenso. Para más información visite www.betfair.com" });

            this.loginErrors.Add("UNRECOGNIZED_DEVICE", new string[] { "Unable to login.", "Your device is not trusted. For more info www.betfair.com",
                                                                          "Login restringido", "O seu equipamento não é fidedigno. Para mais informação visite www.betfair.com",
                                                                          "Login restringido", "Su aparato no es fiable. Para más información visite www.betfair.com" });

            this.loginErrors.Add("INVALID_VENDORCLIENTID", new string[] { "Unable to login.", "Check your internet connection and/or try a new IP address.",
                                                                          "Login restringido", "Verifique a sua ligação à internet ou tente o acesso com um novo endereço IP.",
                                                                          "Login restringido", "Compruebe su conexión a Internet o intente el acceso con una nueva dirección IP." });

            this.loginErrors.Add("UNEXPECTED_ERROR", new string[] { "Unable to login.", "Unexpected error occurred. Try again later.",
                                                                          "Login restringido", "Ocorreu um erro inesperado. Tente mais tarde.",
                                                                          "Login restringido", "Ocurrió un error inesperado. Vuelva a intentar más tarde." });

            // Unlike the other codes, this key contains spaces and a trailing colon, so a lookup
            // matches only if the text is exactly the same, including the colon.
            this.loginErrors.Add("SSO AUTHENTICATION - CALL FAILED:", new string[] { "Unable to login.", "Check your internet connection and/or try a new IP address.",
                                                                          "Login restringido", "Verifique a sua ligação à internet ou tente o acesso com um novo endereço IP.",
                                                                          "Login restringido", "Compruebe su conexión a internet o intente el acceso a través de una nueva dirección IP." });

            this.loginErrors.Add("WAIT_UNTIL_ACTIVATION", new string[] { "Unable to login.", "Software activation took more time than expected. Please wait a few minutes and try again.",
                                                                          "Não foi possível efetuar o login.", "Activação de software demorou mais do que o esperado. Por favor aguarde alguns minutos e tente novamente.",
                                                                          "No fue posible hacer login.", "La activación del software tomó más tiempo de lo esperado. Por favor, espere unos minutos y vuelva a intentarlo." });
        }

        /// <summary>
        /// Runs when the window first loads. It restores the remembered username and account
        /// choice, stamps the version text, awaits the version check, and then reveals exactly one
        /// of updateGrid or loginGrid. Being async void, it hands control back to WPF at the await,
        /// so the loading panel stays on screen while the check runs.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.loadingGrid.Visibility = System.Windows.Visibility.Visible;
            // Rewinds the loading animation so it starts from its first frame whenever the loading
            // panel appears.
            this.loadingGif.Position = TimeSpan.FromSeconds(0);

            this.isLoggedIn = false;
            // Bindings without an explicit source, on this window and the controls under it,
            // resolve against the factory's BetfairStatus object.
            this.DataContext = this.wtFactory.BetfairStatus;

            // The saved name is put back only when remembering is on. usernameLabel is hidden
            // because the box already holds text, and the check box is set to match the stored
            // option.
            if (this.wtFactory.UserOptions.RememberUsername)
            {
                this.usernameTextBox.Text = this.wtFactory.UserOptions.Username;
                this.usernameLabel.Visibility = System.Windows.Visibility.Hidden;
                this.rememberUsernameCheckBox.IsChecked = true;
            }

            // The version comes from the file-version resource of the running assembly, for
            // example 2.1.0.5. It is both shown through ActualVersion and compared with the
            // server's number below.
            System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string version = fvi.FileVersion;

            this.wtFactory.ActualVersion = string.Format("{0} - v{1}", Strings.Strings.Login_09, version);
            // ForceLogout is read here before the reset below, so a forced logout checks the
            // connection-method box only for this showing; later windows fall back to the HasApiNg
            // option alone.
            this.connectionMethodCheckBox.IsChecked = this.wtFactory.ForceLogout || this.wtFactory.UserOptions.HasApiNg;

            // AccountSelector is the list index that loginButton_Click saved, so the account used
            // last time is preselected.
            this.accountListBox.SelectedIndex = this.wtFactory.UserOptions.AccountSelector;
            this.wtFactory.ForceLogout = false;

            // CheckVersion may return null, so the condition below tests the result and its number
            // before using any of its fields.
            OBRETIX.Core.TO.Version newVersion = await this.wtFactory.CheckVersion();

            if (newVersion != null && !string.IsNullOrEmpty(newVersion.Number) && !string.IsNullOrEmpty(version) && version != newVersion.Number)
            {
                this.currentVersionTextBlock.Text = string.Format(Strings.Strings.Login_32, version);
                this.newVersionTextBlock.Text = string.Format(Strings.Strings.Login_33, newVersion.Number);
                // Uses the current culture's month name, then a two-digit day and a four-digit
                // year.
                this.dateVersionTextBlock.Text = newVersion.CreationDate.ToString("MMMM dd, yyyy");
                this.downloadUrl = newVersion.DownloadUrl;

                string features = string.Empty;

                // Picks the feature notes for the language setting: "pt" and "es" each get their
                // own text, and any other value, including an empty one, falls back to Features.
                switch (Properties.Settings.Default.LanguageSetting)
                {
                    case "pt":
                        features = newVersion.FeaturesPT;

                        break;

                    case "es":
                        features = newVersion.FeaturesES;

                        break;

                    default:
                        features = newVersion.Features;

                        break;
                }

                // Feature items arrive separated by '|', and each becomes its own line; for
                // example, "Faster login|New chart" shows on two lines. A null list becomes empty
                // text instead of throwing.
                this.whatsNewTextBox.Text = (features ?? string.Empty).Replace("|", "\n");

                // The skip button is offered only while the release is under five days old. For a
                // release created at midnight on a Monday, it shows through Friday and is hidden
                // from Saturday, when CreationDate plus five days equals today and the strict
                // comparison fails. A time of day later than midnight on CreationDate carries into
                // AddDays, so that release would still offer the button on Saturday.
                this.cancelUpdateButton.Visibility = newVersion.CreationDate.AddDays(5) > DateTime.Today ? Visibility.Visible : Visibility.Hidden;

                this.updateGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.loginGrid.Visibility = System.Windows.Visibility.Visible;
            }

            // Both branches reach this point, so the loading panel closes after the check
            // whichever panel was revealed.
            this.loadingGrid.Visibility = System.Windows.Visibility.Hidden;
            this.loadingGif.Stop();

            // Written after the panels settle. The text goes into messageTextBlock even when the
            // update panel was chosen, so it is visible once the login panel appears.
            if (this.sessionLost)
            {
                this.messageTextBlock.Visibility = System.Windows.Visibility.Visible;
                this.messageTextBlock.Inlines.Clear();
                this.messageTextBlock.Inlines.Add(Strings.Strings.Login_56);
                this.messageTextBlock.Inlines.Add(new LineBreak());
                this.messageTextBlock.Inlines.Add(Strings.Strings.Login_55);
            }
        }

        /// <summary>
        /// Closing here leaves isLoggedIn false, so IsLoggedIn then reports no login.
        /// </summary>
        private void close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// DragMove lets the custom title panel move the window. WPF throws
        /// InvalidOperationException if it is called when the left mouse button is no longer down;
        /// that exception is logged instead of ending the application.
        /// </summary>
        private void titlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                // Every catch in this class logs with the same source label, built from the
                // class's namespace-qualified name, a space and the current method name, and
                // passes the exception along with it.
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Handles one login attempt from start to finish. It shows the spinner, saves the
        /// remember-username choice, gathers the four inputs, awaits the factory's Login and then
        /// routes on the returned status. Because it is async void, the window keeps processing
        /// input during the await.
        /// </summary>
        private async void loginButton_Click(object sender, RoutedEventArgs e)
        {
            // The spinner is shown and both entry panels are hidden before the await, so the wait
            // is visible and the inputs are out of view while the call runs.
            this.loadingGrid.Visibility = System.Windows.Visibility.Visible;
            this.loadingGif.Position = TimeSpan.FromSeconds(0);
            this.loadingGif.Play();
            this.loginGrid.Visibility = System.Windows.Visibility.Hidden;
            this.twoStepGrid.Visibility = System.Windows.Visibility.Hidden;

            // IsChecked is a nullable bool, and a null (indeterminate) state counts as not
            // remembering. The choice and the name are stored before the attempt, so they are kept
            // even if the login fails.
            this.wtFactory.UserOptions.RememberUsername = this.rememberUsernameCheckBox.IsChecked.HasValue && this.rememberUsernameCheckBox.IsChecked.Value;
            if (this.wtFactory.UserOptions.RememberUsername)
            {
                this.wtFactory.UserOptions.Username = this.usernameTextBox.Text;
            }
            else
            {
                // Clearing the stored name means no old name is left in the options once
                // remembering is turned off.
                this.wtFactory.UserOptions.Username = string.Empty;
            }

            try
            {
                // Saved before the cast below, so the index is stored even if that cast then
                // fails.
                this.wtFactory.UserOptions.AccountSelector = this.accountListBox.SelectedIndex;

                // The account items are ListBoxItems, and their content text becomes the
                // subdomain; null content gives an empty string. With no selection at all the cast
                // throws, and the catch below restores the login panel.
                string subdomain = ((ListBoxItem)this.accountListBox.SelectedItem).Content?.ToString() ?? "";
                // The paired boxes work in opposite ways. For the username and the code, a checked
                // box means the masked PasswordBox is current; for the password, a checked box
                // means the plain TextBox is current. The toggle handlers copy values across, so
                // reading the current box gets what the user sees.
                string username = this.usernameCheckBox.IsChecked.Value ? this.usernamePassTextBox.Password : this.usernameTextBox.Text;
                string password = this.passwordCheckBox.IsChecked.Value ? this.passwordTextTextBox.Text : this.passwordTextBox.Password;
                string pin = this.verificationCodeCheckBox.IsChecked.Value ? this.verificationCodePassTextBox.Password : this.verificationCodeTextBox.Text;

                // The pin comes from the verification-code boxes. Every outcome below clears them,
                // so the pin carries only what was typed since the last attempt.
                OBRETIX.BetfairAPI.TO.LoginResult result = await this.wtFactory.Login(username, password, subdomain, pin);

                // The spinner is hidden before the switch, so every branch starts without it. The
                // catch block repeats this because an exception can skip this step.
                this.loadingGrid.Visibility = System.Windows.Visibility.Hidden;
                this.loadingGif.Stop();

                if (result != null )
                {
                    switch (result.Status)
                    {
                        case LoginStatus.Success:
                            {
                                // Secrets are wiped from both the masked and the plain box before
                                // the window closes, so neither keeps the password or code.
                                this.passwordTextBox.Password = string.Empty;
                                this.passwordTextTextBox.Text= string.Empty;
                                this.verificationCodeTextBox.Text = string.Empty;
                                this.verificationCodePassTextBox.Password = string.Empty;

                                // Set before Close, so the value is already true when closing runs
                                // and when IsLoggedIn is read afterwards.
                                this.isLoggedIn = true;
                                // Practice mode is what the user chose, and the only mode without a licence.
                                OBRETIX.Core.TO.Mode.Instance.IsTrainingMode = this.isPracticeModeActive || this.wtFactory.PracticeModeExclusive;

                                this.Close();

                                break;
                            }

                        // The service wants a verification code. The two-step panel replaces the
                        // login panel, and the code boxes are emptied for a fresh entry. The
                        // password boxes are not cleared in this branch, so the next run of this
                        // handler still sends the password together with the new code.
                        case LoginStatus.TwoStepVerificationCodeRequired:
                            {
                                this.verificationCodeMessageTextBlock.Inlines.Clear();
                                // With no error text, the prompt is Login_57 and Login_58 on two
                                // lines. With an error text, Login_53 is followed on the next line
                                // by that text.
                                if (string.IsNullOrEmpty(result.Error))
                                {
                                    this.verificationCodeMessageTextBlock.Inlines.Add(Strings.Strings.Login_57);
                                    this.verificationCodeMessageTextBlock.Inlines.Add(new LineBreak());
                                    this.verificationCodeMessageTextBlock.Inlines.Add(Strings.Strings.Login_58);
                                }
                                else
                                {
                                    this.verificationCodeMessageTextBlock.Inlines.Add(Strings.Strings.Login_53);
                                    this.verificationCodeMessageTextBlock.Inlines.Add(new LineBreak());
                                    this.verificationCodeMessageTextBlock.Inlines.Add(result.Error);
                                }

                                this.loginGrid.Visibility = System.Windows.Visibility.Hidden;
                                this.twoStepGrid.Visibility = System.Windows.Visibility.Visible;

                                this.verificationCodeTextBox.Text = string.Empty;
                                this.verificationCodePassTextBox.Password = string.Empty;
                                // Focus goes to whichever code box is current, following the
                                // checked state of verificationCodeCheckBox.
                                if (this.verificationCodeCheckBox.IsChecked.Value)
                                {
                                    this.verificationCodePassTextBox.Focus();
                                }
                                else
                                {
                                    this.verificationCodeTextBox.Focus();
                                }
                                break;
                            }

                        // Any other status counts as a failure. The login panel returns with the
                        // password and code emptied, focus on the current password box, and
                        // Login_10 shown; the username is kept, so only the password needs
                        // retyping. A non-empty error is added on the next line in brackets, so an
                        // error of INVALID_USERNAME_OR_PASSWORD shows as
                        // "[INVALID_USERNAME_OR_PASSWORD]".
                        default:
                            {
                                this.loginGrid.Visibility = System.Windows.Visibility.Visible;
                                this.passwordTextBox.Password = string.Empty;
                                this.passwordTextTextBox.Text = string.Empty;
                                this.verificationCodeTextBox.Text = string.Empty;
                                this.verificationCodePassTextBox.Password = string.Empty;
                                if (this.passwordCheckBox.IsChecked.Value)
                                {
                                    this.passwordTextTextBox.Focus();
                                }
                                else
                                {
                                    this.passwordTextBox.Focus();
                                }
                                this.messageTextBlock.Visibility = System.Windows.Visibility.Visible;
                                this.messageTextBlock.Inlines.Clear();
                                this.messageTextBlock.Inlines.Add(Strings.Strings.Login_10);
                                if (!string.IsNullOrEmpty(result.Error))
                                {
                                    this.messageTextBlock.Inlines.Add(new LineBreak());

                                    this.messageTextBlock.Inlines.Add("[" + result.Error + "]");
                                }
                                break;
                            }
                    }
                }
                else
                {
                    // A null result is handled like a failed status, but there is no error text to
                    // add, so only Login_10 is shown.
                    this.loginGrid.Visibility = System.Windows.Visibility.Visible;
                    this.passwordTextBox.Password = string.Empty;
                    this.passwordTextTextBox.Text = string.Empty;
                    this.verificationCodeTextBox.Text = string.Empty;
                    this.verificationCodePassTextBox.Password = string.Empty;
                    if (this.passwordCheckBox.IsChecked.Value)
                    {
                        this.passwordTextTextBox.Focus();
                    }
                    else
                    {
                        this.passwordTextBox.Focus();
                    }
                    this.messageTextBlock.Visibility = System.Windows.Visibility.Visible;
                    this.messageTextBlock.Inlines.Clear();
                    this.messageTextBlock.Inlines.Add(Strings.Strings.Login_10);
                }
            }
            catch (Exception ex)
            {
                // An exception may come before the spinner was hidden, so this block hides it
                // itself. It then restores the login panel, clears the secrets and shows Login_10,
                // shows the full exception text in a message box and logs it.
                this.loadingGrid.Visibility = System.Windows.Visibility.Hidden;
                this.loadingGif.Stop();
                this.loginGrid.Visibility = System.Windows.Visibility.Visible;
                this.passwordTextBox.Password = string.Empty;
                this.passwordTextTextBox.Text = string.Empty;
                this.verificationCodeTextBox.Text = string.Empty;
                this.verificationCodePassTextBox.Password = string.Empty;
                if (this.passwordCheckBox.IsChecked.Value)
                {
                    this.passwordTextTextBox.Focus();
                }
                else
                {
                    this.passwordTextBox.Focus();
                }
                this.messageTextBlock.Visibility = System.Windows.Visibility.Visible;
                this.messageTextBlock.Inlines.Clear();
                this.messageTextBlock.Inlines.Add(Strings.Strings.Login_10);

                MessageBox.Show(ex.ToString());

                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Refreshes the Caps Lock notice on each key press in the password box. Nothing else
        /// updates it, so it reflects the key state at the last key press here.
        /// </summary>
        private void passwordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.GetKeyStates(System.Windows.Input.Key.CapsLock) == KeyStates.Toggled)
            {
                this.capsLockTextBlock.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.capsLockTextBlock.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Keeps the loading animation looping: when the media reaches its end, it is rewound to 1
        /// ms and carries on playing.
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.loadingGif.Position = TimeSpan.FromMilliseconds(1);
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void forgotPasswordTxt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string subdomain = ((ListBoxItem)this.accountListBox.SelectedItem).Content?.ToString() ?? "";
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://" + subdomain + "/register/user-forgot") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Unchecks countryCheckBox and writes the chosen localized name into the Label inside its
        /// template. cancelButton_Click and validateRegister clear the selection by setting
        /// SelectedIndex to -1, which raises this handler with a null SelectedItem, and the label
        /// then goes back to Login_16.
        /// </summary>
        private void countryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.countryCheckBox.IsChecked = false;
                // GetVisualChild searches the check box's visual tree for a Label. If none is
                // found, the Content assignment below throws and the catch logs it.
                Label countryCheckBoxLabel = ToolBox.GetVisualChild<Label>(this.countryCheckBox);
                // The default pair is only a placeholder, since its Value is null. The branch
                // below tests the same condition before reading Value, so the placeholder is never
                // dereferenced.
                KeyValuePair<string, string> selectedKvpCountryItem = ((ListBox)sender).SelectedItem == null || !(((ListBox)sender).SelectedItem is KeyValuePair<string, string>) ? default(KeyValuePair<string, string>) :
                                                                      (KeyValuePair<string, string>)((ListBox)sender).SelectedItem;


                if (((ListBox)sender).SelectedItem != null && ((ListBox)sender).SelectedItem is KeyValuePair<string, string>)
                {
                    countryCheckBoxLabel.Content = selectedKvpCountryItem.Value.ToString();
                }
                else
                {
                    countryCheckBoxLabel.Content = Strings.Strings.Login_16;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private async void confirmButton_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Leaves the register panel for the login panel and empties every register field, along
        /// with the password and code boxes. Setting SelectedIndex to -1 raises
        /// countryListBox_SelectionChanged, which writes the same Login_16 label and unchecks the
        /// same box, so the two handlers leave matching state.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.registerGrid.Visibility = System.Windows.Visibility.Hidden;
                this.loginGrid.Visibility = System.Windows.Visibility.Visible;

                this.errorMsgEmail.Visibility = System.Windows.Visibility.Hidden;
                this.nameTxt.Text = string.Empty;
                this.emailTxt.Text = string.Empty;
                this.emailConfirmTxt.Text = string.Empty;
                this.passwordTextBox.Password = string.Empty;
                this.passwordTextTextBox.Text = string.Empty;
                this.verificationCodeTextBox.Text = string.Empty;
                this.verificationCodePassTextBox.Password = string.Empty;

                Label countryCheckBoxLabel = ToolBox.GetVisualChild<Label>(this.countryCheckBox);
                countryCheckBoxLabel.Content = Strings.Strings.Login_16;

                this.countryListBox.SelectedIndex = -1;
                this.countryCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private async void startTradingbtn_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the store page in the default browser; a launch failure is only logged.
        /// </summary>
        private void renewButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.evvotro.com/store") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private async void continueButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A click on the window background unchecks countryCheckBox, the same step taken when
        /// focus enters any register text field, so the country picker is unchecked once the user
        /// moves elsewhere.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.countryCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The same unchecking as Window_MouseLeftButtonDown, for focus moving into the name field
        /// by mouse or keyboard.
        /// </summary>
        private void nameTxt_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.countryCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The same unchecking, for focus moving into the e-mail field.
        /// </summary>
        private void emailTxt_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.countryCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// The same unchecking, for focus moving into the e-mail confirmation field.
        /// </summary>
        private void emailConfirmTxt_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.countryCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Opens the product website in the default browser.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.evvotro.com") { UseShellExecute = true });
        }

        /// <summary>
        /// True only after a Success status in loginButton_Click; read it once the window has
        /// closed to learn the outcome.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return isLoggedIn; }
        }

        /// <summary>
        /// Downloads the new installer without blocking the UI. The file name is the last segment
        /// of the download URL's path, saved under that name in the user's temp folder. WebClient
        /// raises its events on the UI thread that started the download, so the two handlers can
        /// set controls directly.
        /// </summary>
        private void updateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebClient webClient = new WebClient();

                Uri downloadUri = new Uri(downloadUrl);
                string fileName = System.IO.Path.GetFileName(downloadUri.LocalPath);
                tempPath = System.IO.Path.GetTempPath() + "\\" + fileName;

                // The handlers are attached before DownloadFileAsync starts, so no progress or
                // completion event can arrive unheard.
                webClient.DownloadProgressChanged += OnDownloadProgressChanged;
                webClient.DownloadFileCompleted += OnDownloadComplete;
                webClient.DownloadFileAsync(downloadUri, tempPath);

                // Once the download is under way, the update and skip buttons are hidden so the
                // user can neither start a second download nor skip the update; the progress panel
                // takes their place.
                this.goUpdateTextBlock.Visibility = Visibility.Visible;
                this.updateButton.Visibility = Visibility.Hidden;
                this.progressGrid.Visibility = Visibility.Visible;
                this.cancelUpdateButton.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// ProgressPercentage runs from 0 to 100. For example, 37 sets the bar to 37 and the text
        /// to "37 %".
        /// </summary>
        void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.updateProgressBar.Value = e.ProgressPercentage;
            this.updateTextBlock.Text = e.ProgressPercentage.ToString() + " %";
        }

        /// <summary>
        /// On cancel or error, the update button comes back for another try and the progress panel
        /// is hidden; the skip button stays hidden. Only errors are logged, since a cancellation
        /// carries no exception. On success, the downloaded file is opened through the shell and
        /// this window closes with isLoggedIn still false.
        /// </summary>
        void OnDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                if (e.Error != null)
                {
                    this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), e.Error);
                }

                this.updateButton.Visibility = Visibility.Visible;
                this.progressGrid.Visibility = Visibility.Hidden;
                return;
            }
            // Shell execution opens the file with the program associated with its type.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = this.tempPath,
                UseShellExecute = true
            });

            this.Close();
        }

        /// <summary>
        /// Scrolls to the first country whose localized name starts with the pressed key. The key's
        /// name is lower-cased and must appear at index 0 of a lower-cased value, scanning in the
        /// sorted display order, so pressing P scrolls to the first name beginning with "p". For
        /// other keys the key's name, such as "D1" or "Space", is what gets matched. Only the view
        /// moves; the selection does not change.
        /// </summary>
        private void countryListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (this.countryListBox.Items != null)
                {
                    int index = -1;
                    for (int i = 0; i < this.countryListBox.Items.Count; i++)
                    {
                        // Each item is one of the KeyValuePairs from the sorted ItemsSource, so
                        // the cast holds, and ScrollIntoView is given that same item object.
                        if (((KeyValuePair<string, string>)this.countryListBox.Items[i]).Value.ToLower().IndexOf(e.Key.ToString().ToLower()) == 0)
                        {
                            index = i;

                            break;
                        }
                    }
                    if (index > -1)
                    {
                        this.countryListBox.ScrollIntoView(this.countryListBox.Items[index]);
                    }
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Switches to the masked username box. The plain text is copied in first, so nothing typed
        /// is lost, and the toggle's caption becomes Login_36.
        /// </summary>
        private void usernameCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.usernamePassTextBox.Password = this.usernameTextBox.Text;
                TextBlock textBlock = ToolBox.GetVisualChild<TextBlock>(this.usernameCheckBox);
                if (textBlock != null)
                {
                    textBlock.Text = Strings.Strings.Login_36;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Switches back to the plain username box, copying the masked value across and setting the
        /// caption to Login_37.
        /// </summary>
        private void usernameCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.usernameTextBox.Text = this.usernamePassTextBox.Password;
                TextBlock textBlock = ToolBox.GetVisualChild<TextBlock>(this.usernameCheckBox);
                if (textBlock != null)
                {
                    textBlock.Text = Strings.Strings.Login_37;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// For the password the meaning is reversed: checking reveals it by copying the PasswordBox
        /// value into the plain TextBox, and the caption becomes Login_37. Across all three
        /// toggles, Login_36 goes with the masked state and Login_37 with the plain one.
        /// </summary>
        private void passwordCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.passwordTextTextBox.Text = this.passwordTextBox.Password;
                TextBlock textBlock = ToolBox.GetVisualChild<TextBlock>(this.passwordCheckBox);
                if (textBlock != null)
                {
                    textBlock.Text = Strings.Strings.Login_37;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Hides the password again by copying the plain text back into the PasswordBox, with the
        /// caption Login_36.
        /// </summary>
        private void passwordCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.passwordTextBox.Password = this.passwordTextTextBox.Text;
                TextBlock textBlock = ToolBox.GetVisualChild<TextBlock>(this.passwordCheckBox);
                if (textBlock != null)
                {
                    textBlock.Text = Strings.Strings.Login_36;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Works like the username toggle: checking moves the code into the masked box and sets
        /// Login_36.
        /// </summary>
        private void verificationCodeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.verificationCodePassTextBox.Password = this.verificationCodeTextBox.Text;
                TextBlock textBlock = ToolBox.GetVisualChild<TextBlock>(this.verificationCodeCheckBox);
                if (textBlock != null)
                {
                    textBlock.Text = Strings.Strings.Login_36;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Unchecking moves the code back into the plain box and sets Login_37.
        /// </summary>
        private void verificationCodeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.verificationCodeTextBox.Text = this.verificationCodePassTextBox.Password;
                TextBlock textBlock = ToolBox.GetVisualChild<TextBlock>(this.verificationCodeCheckBox);
                if (textBlock != null)
                {
                    textBlock.Text = Strings.Strings.Login_37;
                }
            }
            catch (Exception ex)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Choosing an account unchecks accountCheckBox, the same pattern used for the country
        /// picker.
        /// </summary>
        private void accountListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.accountCheckBox.IsChecked = false;
        }

        /// <summary>
        /// Skips the update and shows the login panel. The button can be clicked only while
        /// visible, that is, within five days of the release and before a download starts.
        /// </summary>
        private void cancelUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            this.updateGrid.Visibility = System.Windows.Visibility.Hidden;
            this.loginGrid.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Returns true only when both e-mails are equal and well formed, a country other than
        /// empty or the Login_16 text is chosen, and the name is longer than two characters. On
        /// success it also hides the error and resets the country picker. On failure it shows at
        /// most one message, checked in order: mismatched e-mails, then missing country, then name.
        /// Any exception is logged and counts as invalid.
        /// </summary>
        private bool validateRegister(string email, string confirmEmail, string country, string name)
        {
            try
            {
                // all fields must have content and email must be valid and must be the same as it's confirmation
                if (email != string.Empty  && IsValidEmail(email) && email.Equals(confirmEmail) && 
                     country != string.Empty && country != Strings.Strings.Login_16  &&
                     name != string.Empty  && name.Length > 2)
                {
                    this.errorMsgEmail.Visibility = System.Windows.Visibility.Hidden;

                    Label countryCheckBoxLabel = ToolBox.GetVisualChild<Label>(this.countryCheckBox);
                    countryCheckBoxLabel.Content = Strings.Strings.Login_16;
                    this.countryListBox.SelectedIndex = -1;
                    this.countryCheckBox.IsChecked = false;

                    return true;
                }

                if (!email.Equals(confirmEmail))
                {
                    this.errorMsgEmail.Visibility = System.Windows.Visibility.Visible;
                    this.errorMsgEmail.Text = Strings.Strings.Login_17;
                }
                else if (country == string.Empty || country == Strings.Strings.Login_16)
                {
                    this.errorMsgEmail.Visibility = System.Windows.Visibility.Visible;
                    this.errorMsgEmail.Text = Strings.Strings.Login_30;
                }
                else if (name == string.Empty || name.Length < 2)
                {
                    this.errorMsgEmail.Visibility = System.Windows.Visibility.Visible;
                    this.errorMsgEmail.Text = Strings.Strings.Login_29;
                }

                return false;
            }
            catch (Exception e)
            {
                this.wtFactory.Logger.SetLogFunc(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString(), e);
                return false;
            }
        }

        /// <summary>
        /// Relies on MailAddress parsing, which throws on malformed text, so the method returns
        /// false. Requiring Address to equal the input also rejects text that parses only with
        /// extras, such as a display name before an address in angle brackets, where Address holds
        /// only the bracketed part.
        /// </summary>
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the sign-up page in the default browser and moves from the first-login panel to
        /// the login panel, so the user can log in after creating the account.
        /// </summary>
        private void firstLoginCreateAccountButton_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://goo.gl/2K0RLD") { UseShellExecute = true });
            this.firstLoginGrid.Visibility = System.Windows.Visibility.Hidden;
            this.loginGrid.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Skips account creation and goes straight to the login panel.
        /// </summary>
        private void firstLoginHaveAccountButton_Click(object sender, RoutedEventArgs e)
        {
            this.firstLoginGrid.Visibility = System.Windows.Visibility.Hidden;
            this.loginGrid.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Runs once the native handle exists. HwndSource.FromHwnd returns null for a handle it has
        /// no source for; in that case no hook is added and maximizing uses default sizing.
        /// </summary>
        private void win_SourceInitialized(object sender, System.EventArgs e)
        {
            System.IntPtr handle = (new WindowInteropHelper(this)).Handle;
            HwndSource source = HwndSource.FromHwnd(handle);
            if (source == null)
            {
                return;
            }

            source.AddHook(new HwndSourceHook(WindowProc));
        }

        /// <summary>
        /// Called for every message sent to this window, but acts only on the min/max-info message,
        /// whose lParam points at the MINMAXINFO that WmGetMinMaxInfo edits. Setting handled to
        /// true makes WPF return IntPtr.Zero for that message without further processing, so the
        /// edited sizes stand. All other messages stay unhandled and take their normal path. Being
        /// static, it uses none of the window's state.
        /// </summary>
        private static IntPtr WindowProc(
              IntPtr hwnd,
              int msg,
              IntPtr wParam,
              IntPtr lParam,
              ref bool handled)
        {
            switch (msg)
            {
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Copies the MINMAXINFO out of unmanaged memory, changes only the maximized position and
        /// size, and writes it back. The position is relative to the monitor, which is why it is
        /// the offset between the working area and the bounds.
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromHandle(hwnd);
            System.Drawing.Rectangle workingArea = currentScreen.WorkingArea;
            System.Drawing.Rectangle monitorArea = currentScreen.Bounds;

            // For example, a 1920x1080 monitor at (0,0) with a 40-pixel taskbar at the bottom has
            // a working area from (0,0) to (1920,1040), giving position (0,0) and size 1920x1040.
            // With the taskbar at the top, the working area starts at y 40, giving position (0,40)
            // and the same size. On a second monitor at x 1920, both Lefts are 1920, so the x
            // offset stays 0.
            mmi.ptMaxPosition.x = Math.Abs(workingArea.Left - monitorArea.Left);
            mmi.ptMaxPosition.y = Math.Abs(workingArea.Top - monitorArea.Top);
            mmi.ptMaxSize.x = Math.Abs(workingArea.Right - workingArea.Left);
            mmi.ptMaxSize.y = Math.Abs(workingArea.Bottom - workingArea.Top);

            // Writes the edited copy back into the memory the system passed in, which is where the
            // result is read from after the message returns.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
    }
}
