using System.ComponentModel;

namespace lanleRa.ConnectorLib.SharedEnums;

/// <summary>
///     Two-letter national languages (ISO 639-1)
/// </summary>
public enum IsoLanguage2
{
    /// <summary>
    ///     Abkhazian
    /// </summary>
    [Description("Abkhazian")] ab,

    /// <summary>
    ///     Afar
    /// </summary>
    [Description("Afar")] aa,

    /// <summary>
    ///     Afrikaans
    /// </summary>
    [Description("Afrikaans")] af_ZA,

    /// <summary>
    ///     Albanian
    /// </summary>
    [Description("Albanian")] sq_AL,

    /// <summary>
    ///     Amharic
    /// </summary>
    [Description("Amharic")] am,

    /// <summary>
    ///     Arabic
    /// </summary>
    [Description("Arabic")] ar,

    /// <summary>
    ///     Arabic
    /// </summary>
    [Description("Arabic")] ar_AR,

    /// <summary>
    ///     Arabic (Algeria)
    /// </summary>
    [Description("Arabic (Algeria)")] ar_DZ,

    /// <summary>
    ///     Arabic (Bahrain)
    /// </summary>
    [Description("Arabic (Bahrain)")] ar_BH,

    /// <summary>
    ///     Arabic (Egypt)
    /// </summary>
    [Description("Arabic (Egypt)")] ar_EG,

    /// <summary>
    ///     Arabic (Iraq)
    /// </summary>
    [Description("Arabic (Iraq)")] ar_IQ,

    /// <summary>
    ///     Arabic (Jordan)
    /// </summary>
    [Description("Arabic (Jordan)")] ar_JO,

    /// <summary>
    ///     Arabic (Kuwait)
    /// </summary>
    [Description("Arabic (Kuwait)")] ar_KW,

    /// <summary>
    ///     Arabic (Lebanon)
    /// </summary>
    [Description("Arabic (Lebanon)")] ar_LB,

    /// <summary>
    ///     Arabic (Libya)
    /// </summary>
    [Description("Arabic (Libya)")] ar_LY,

    /// <summary>
    ///     Arabic (Morocco)
    /// </summary>
    [Description("Arabic (Morocco)")] ar_MA,

    /// <summary>
    ///     Arabic (Oman)
    /// </summary>
    [Description("Arabic (Oman)")] ar_OM,

    /// <summary>
    ///     Arabic (Qatar)
    /// </summary>
    [Description("Arabic (Qatar)")] ar_QA,

    /// <summary>
    ///     Arabic (Saudi Arabia)
    /// </summary>
    [Description("Arabic (Saudi Arabia)")] ar_SA,

    /// <summary>
    ///     Arabic (Sudan)
    /// </summary>
    [Description("Arabic (Sudan)")] ar_SD,

    /// <summary>
    ///     Arabic (Syria)
    /// </summary>
    [Description("Arabic (Syria)")] ar_SY,

    /// <summary>
    ///     Arabic (Tunisia)
    /// </summary>
    [Description("Arabic (Tunisia)")] ar_TN,

    /// <summary>
    ///     Arabic (UAE)
    /// </summary>
    [Description("Arabic (UAE)")] ar_AE,

    /// <summary>
    ///     Arabic (Yemen)
    /// </summary>
    [Description("Arabic (Yemen)")] ar_YE,

    /// <summary>
    ///     Armenian
    /// </summary>
    [Description("Armenian")] hy,

    /// <summary>
    ///     Aymara
    /// </summary>
    [Description("Aymara")] ay,

    /// <summary>
    ///     Azeri
    /// </summary>
    [Description("Azeri")] az,

    /// <summary>
    ///     Bashkir
    /// </summary>
    [Description("Bashkir")] ba,

    /// <summary>
    ///     Basque
    /// </summary>
    [Description("Basque")] eu_ES,

    /// <summary>
    ///     Belarusian
    /// </summary>
    [Description("Belarusian")] be_BY,

    /// <summary>
    ///     Bengali
    /// </summary>
    [Description("Bengali")] bn,

    /// <summary>
    ///     Bengali (India)
    /// </summary>
    [Description("Bengali (India)")] bn_IN,

    /// <summary>
    ///     Bhutani
    /// </summary>
    [Description("Bhutani")] dz,

    /// <summary>
    ///     Bihari
    /// </summary>
    [Description("Bihari")] bh,

    /// <summary>
    ///     Bislama
    /// </summary>
    [Description("Bislama")] bi,

    /// <summary>
    ///     Breton
    /// </summary>
    [Description("Breton")] br,

    /// <summary>
    ///     Bulgarian
    /// </summary>
    [Description("Bulgarian")] bg_BG,

    /// <summary>
    ///     Burmese
    /// </summary>
    [Description("Burmese")] my,

    /// <summary>
    ///     Cambodian
    /// </summary>
    [Description("Cambodian")] km,

    /// <summary>
    ///     Catalan
    /// </summary>
    [Description("Catalan")] ca_ES,

    /// <summary>
    ///     Chinese
    /// </summary>
    [Description("Chinese")] zh_TW,

    /// <summary>
    ///     Chinese (Hongkong)
    /// </summary>
    [Description("Chinese (Hongkong)")] zh_HK,

    /// <summary>
    ///     Chinese (Macau)
    /// </summary>
    [Description("Chinese (Macau)")] zh_MO,

    /// <summary>
    ///     Chinese (Simplified)
    /// </summary>
    [Description("Chinese (Simplified)")] zh_CN,

    /// <summary>
    ///     Chinese (Singapore)
    /// </summary>
    [Description("Chinese (Singapore)")] zh_SG,

    /// <summary>
    ///     Corsican
    /// </summary>
    [Description("Corsican")] co,

    /// <summary>
    ///     Croatian
    /// </summary>
    [Description("Croatian")] hr_HR,

    /// <summary>
    ///     Czech
    /// </summary>
    [Description("Czech")] cs_CZ,

    /// <summary>
    ///     Danish
    /// </summary>
    [Description("Danish")] da_DK,

    /// <summary>
    ///     Portuguese (Brazilian)
    /// </summary>
    [Description("Portuguese (Brazilian)")] pt_BR,

    /// <summary>
    ///     Dutch
    /// </summary>
    [Description("Dutch")] nl_NL,

    /// <summary>
    ///     Dutch (Belgian)
    /// </summary>
    [Description("Dutch (Belgian)")] nl_BE,

    /// <summary>
    ///     English (U.K)
    /// </summary>
    [Description("English (U.K)")] en_GB,

    /// <summary>
    ///     English (Australia)
    /// </summary>
    [Description("English (Australia)")] en_AU,

    /// <summary>
    ///     English (Belize)
    /// </summary>
    [Description("English (Belize)")] en_BZ,

    /// <summary>
    ///     English (Botswana)
    /// </summary>
    [Description("English (Botswana)")] en_BW,

    /// <summary>
    ///     English (Canada)
    /// </summary>
    [Description("English (Canada)")] en_CA,

    /// <summary>
    ///     English (Caribbean)
    /// </summary>
    [Description("English (Caribbean)")] en_CB,

    /// <summary>
    ///     English (Denmark)
    /// </summary>
    [Description("English (Denmark)")] en_DK,

    /// <summary>
    ///     English (Eire)
    /// </summary>
    [Description("English (Eire)")] en_IE,

    /// <summary>
    ///     English (Jamaica)
    /// </summary>
    [Description("English (Jamaica)")] en_JM,

    /// <summary>
    ///     English (New Zealand)
    /// </summary>
    [Description("English (New Zealand)")] en_NZ,

    /// <summary>
    ///     English (Philippines)
    /// </summary>
    [Description("English (Philippines)")] en_PH,

    /// <summary>
    ///     English (Pirate)
    /// </summary>
    [Description("English (Pirate)")] en_PI,

    /// <summary>
    ///     English (India)
    /// </summary>
    [Description("English (India)")] en_IN,

    /// <summary>
    ///     English (Upside Down)
    /// </summary>
    [Description("English (Upside Down)")] en_UD,

    /// <summary>
    ///     Englush (Singapore)
    /// </summary>
    [Description("Englush (Singapore)")] en_SG,

    /// <summary>
    ///     English (Malaysia
    /// </summary>
    [Description("English (Malaysia")] en_MY,

    /// <summary>
    ///     English (South Africa)
    /// </summary>
    [Description("English (South Africa)")] en_ZA,

    /// <summary>
    ///     English (Trinidad)
    /// </summary>
    [Description("English (Trinidad)")] en_TT,

    /// <summary>
    ///     English (U.S.)
    /// </summary>
    [Description("English (U.S.)")] en_US,

    /// <summary>
    ///     English (Zimbabwe)
    /// </summary>
    [Description("English (Zimbabwe)")] en_ZW,

    /// <summary>
    ///     Esperanto
    /// </summary>
    [Description("Esperanto")] eo,

    /// <summary>
    ///     Esperanto
    /// </summary>
    [Description("Esperanto")] eo_EO,

    /// <summary>
    ///     Estonian
    /// </summary>
    [Description("Estonian")] et_EE,

    /// <summary>
    ///     Faeroese
    /// </summary>
    [Description("Faeroese")] fo_FO,

    /// <summary>
    ///     Farsi
    /// </summary>
    [Description("Farsi")] fa_IR,

    /// <summary>
    ///     Fiji
    /// </summary>
    [Description("Fiji")] fj,

    /// <summary>
    ///     Finnish
    /// </summary>
    [Description("Finnish")] fi_FI,

    /// <summary>
    ///     French
    /// </summary>
    [Description("French")] fr_FR,

    /// <summary>
    ///     French (Belgian)
    /// </summary>
    [Description("French (Belgian)")] fr_BE,

    /// <summary>
    ///     French (Canadian)
    /// </summary>
    [Description("French (Canadian)")] fr_CA,

    /// <summary>
    ///     French (Luxembourg)
    /// </summary>
    [Description("French (Luxembourg)")] fr_LU,

    /// <summary>
    ///     French (Monaco)
    /// </summary>
    [Description("French (Monaco)")] fr_MC,

    /// <summary>
    ///     French (Swiss)
    /// </summary>
    [Description("French (Swiss)")] fr_CH,

    /// <summary>
    ///     Frisian
    /// </summary>
    [Description("Frisian")] fy,

    /// <summary>
    ///     Galician
    /// </summary>
    [Description("Galician")] gl_ES,

    /// <summary>
    ///     Georgian
    /// </summary>
    [Description("Georgian")] ka_GE,

    /// <summary>
    ///     German
    /// </summary>
    [Description("German")] de_DE,

    /// <summary>
    ///     German (Austrian)
    /// </summary>
    [Description("German (Austrian)")] de_AT,

    /// <summary>
    ///     German (Belgium)
    /// </summary>
    [Description("German (Belgium)")] de_BE,

    /// <summary>
    ///     German (Liechtenstein
    /// </summary>
    [Description("German (Liechtenstein")] de_LI,

    /// <summary>
    ///     German (Luxembourg)
    /// </summary>
    [Description("German (Luxembourg)")] de_LU,

    /// <summary>
    ///     German (Swiss)
    /// </summary>
    [Description("German (Swiss)")] de_CH,

    /// <summary>
    ///     Greek
    /// </summary>
    [Description("Greek")] el_GR,

    /// <summary>
    ///     Leet Speak
    /// </summary>
    [Description("Leet Speak")] fb_LT,

    /// <summary>
    ///     Greenlandic
    /// </summary>
    [Description("Greenlandic")] kl_GL,

    /// <summary>
    ///     Guarani
    /// </summary>
    [Description("Guarani")] gn,

    /// <summary>
    ///     Gujarati
    /// </summary>
    [Description("Gujarati")] gu,

    /// <summary>
    ///     Hausa
    /// </summary>
    [Description("Hausa")] ha,

    /// <summary>
    ///     Hebrew
    /// </summary>
    [Description("Hebrew")] he_IL,

    /// <summary>
    ///     Hindi
    /// </summary>
    [Description("Hindi")] hi_IN,

    /// <summary>
    ///     Hungarian
    /// </summary>
    [Description("Hungarian")] hu_HU,

    /// <summary>
    ///     Icelandic
    /// </summary>
    [Description("Icelandic")] is_IS,

    /// <summary>
    ///     Indonesian
    /// </summary>
    [Description("Indonesian")] id_ID,

    /// <summary>
    ///     Interlingua
    /// </summary>
    [Description("Interlingua")] ia,

    /// <summary>
    ///     Interlingue
    /// </summary>
    [Description("Interlingue")] ie,

    /// <summary>
    ///     Inuktitut
    /// </summary>
    [Description("Inuktitut")] iu,

    /// <summary>
    ///     Inupiak
    /// </summary>
    [Description("Inupiak")] ik,

    /// <summary>
    ///     Irish
    /// </summary>
    [Description("Irish")] ga_IE,

    /// <summary>
    ///     Italian
    /// </summary>
    [Description("Italian")] it_IT,

    /// <summary>
    ///     Italian (Swiss)
    /// </summary>
    [Description("Italian (Swiss)")] it_CH,

    /// <summary>
    ///     Japanese
    /// </summary>
    [Description("Japanese")] ja_JP,

    /// <summary>
    ///     Japanese (Kansai)
    /// </summary>
    [Description("Japanese (Kansai)")] ja_KS,

    /// <summary>
    ///     Javanese
    /// </summary>
    [Description("Javanese")] jw,

    /// <summary>
    ///     Javanese (Basa Jawa)
    /// </summary>
    [Description("Javanese (Basa Jawa)")] jv_ID,

    /// <summary>
    ///     Kannada
    /// </summary>
    [Description("Kannada")] kn,

    /// <summary>
    ///     Kashmiri
    /// </summary>
    [Description("Kashmiri")] ks,

    /// <summary>
    ///     Kashmiri (India)
    /// </summary>
    [Description("Kashmiri (India)")] ks_IN,

    /// <summary>
    ///     Kazakh
    /// </summary>
    [Description("Kazakh")] kk,

    /// <summary>
    ///     Kernewek
    /// </summary>
    [Description("Kernewek")] kw_GB,

    /// <summary>
    ///     Kinyarwanda
    /// </summary>
    [Description("Kinyarwanda")] rw,

    /// <summary>
    ///     Kirghiz
    /// </summary>
    [Description("Kirghiz")] ky,

    /// <summary>
    ///     Kirundi
    /// </summary>
    [Description("Kirundi")] rn,

    /// <summary>
    ///     Korean
    /// </summary>
    [Description("Korean")] ko_KR,

    /// <summary>
    ///     Kurdish
    /// </summary>
    [Description("Kurdish")] ku_TR,

    /// <summary>
    ///     Laothian
    /// </summary>
    [Description("Laothian")] lo,

    /// <summary>
    ///     Latin
    /// </summary>
    [Description("Latin")] la,

    /// <summary>
    ///     Latvian
    /// </summary>
    [Description("Latvian")] lv_LV,

    /// <summary>
    ///     Lingala
    /// </summary>
    [Description("Lingala")] ln,

    /// <summary>
    ///     Lithuanian
    /// </summary>
    [Description("Lithuanian")] lt_LT,

    /// <summary>
    ///     Macedonian
    /// </summary>
    [Description("Macedonian")] mk_MK,

    /// <summary>
    ///     Malagasy
    /// </summary>
    [Description("Malagasy")] mg,

    /// <summary>
    ///     Malayalam
    /// </summary>
    [Description("Malayalam")] ml,

    /// <summary>
    ///     Malay (Brunei Darussalam)
    /// </summary>
    [Description("Malay (Brunei Darussalam)")] ms_BN,

    /// <summary>
    ///     Malay (Malaysia)
    /// </summary>
    [Description("Malay (Malaysia)")] ms_MY,

    /// <summary>
    ///     Maltese
    /// </summary>
    [Description("Maltese")] mt_MT,

    /// <summary>
    ///     Maori
    /// </summary>
    [Description("Maori")] mi,

    /// <summary>
    ///     Marathi
    /// </summary>
    [Description("Marathi")] mr_IN,

    /// <summary>
    ///     Moldavian
    /// </summary>
    [Description("Moldavian")] mo,

    /// <summary>
    ///     Mongolian
    /// </summary>
    [Description("Mongolian")] mn,

    /// <summary>
    ///     Nauru
    /// </summary>
    [Description("Nauru")] na,

    /// <summary>
    ///     Nepali
    /// </summary>
    [Description("Nepali")] ne_NP,

    /// <summary>
    ///     Nepali (India)
    /// </summary>
    [Description("Nepali (India)")] ne_IN,

    /// <summary>
    ///     Norwegian (Bokmal)
    /// </summary>
    [Description("Norwegian (Bokmal)")] nb_NO,

    /// <summary>
    ///     Norwegian (Nynorsk)
    /// </summary>
    [Description("Norwegian (Nynorsk)")] nn_NO,

    /// <summary>
    ///     Occitan
    /// </summary>
    [Description("Occitan")] oc,

    /// <summary>
    ///     Oriya
    /// </summary>
    [Description("Oriya")] or,

    /// <summary>
    ///     Oromo (Afan)
    /// </summary>
    [Description("Oromo (Afan)")] om,

    /// <summary>
    ///     Pashto, Pushto
    /// </summary>
    [Description("Pashto, Pushto")] ps,

    /// <summary>
    ///     Polish
    /// </summary>
    [Description("Polish")] pl_PL,

    /// <summary>
    ///     Portuguese
    /// </summary>
    [Description("Portuguese")] pt_PT,

    /// <summary>
    ///     Punjabi
    /// </summary>
    [Description("Punjabi")] pa,

    /// <summary>
    ///     Quechua
    /// </summary>
    [Description("Quechua")] qu,

    /// <summary>
    ///     Rhaeto-Romance
    /// </summary>
    [Description("Rhaeto-Romance")] rm,

    /// <summary>
    ///     Romanian
    /// </summary>
    [Description("Romanian")] ro_RO,

    /// <summary>
    ///     Russian
    /// </summary>
    [Description("Russian")] ru_RU,

    /// <summary>
    ///     Russian (Byelorussian)
    /// </summary>
    [Description("Russian (Byelorussian)")] ru_BY,

    /// <summary>
    ///     Russian (Ukraine)
    /// </summary>
    [Description("Russian (Ukraine)")] ru_UA,

    /// <summary>
    ///     Northern Sami
    /// </summary>
    [Description("Northern Sami")] se_NO,

    /// <summary>
    ///     Samoan
    /// </summary>
    [Description("Samoan")] sm,

    /// <summary>
    ///     Sangho
    /// </summary>
    [Description("Sangho")] sg,

    /// <summary>
    ///     Sanskrit
    /// </summary>
    [Description("Sanskrit")] sa,

    /// <summary>
    ///     Scots Gaelic
    /// </summary>
    [Description("Scots Gaelic")] gd,

    /// <summary>
    ///     Serbian
    /// </summary>
    [Description("Serbian")] sr_SR,

    /// <summary>
    ///     Serbo-Croatian
    /// </summary>
    [Description("Serbo-Croatian")] sh,

    /// <summary>
    ///     Sesotho
    /// </summary>
    [Description("Sesotho")] st,

    /// <summary>
    ///     Setswana
    /// </summary>
    [Description("Setswana")] tn,

    /// <summary>
    ///     Shona
    /// </summary>
    [Description("Shona")] sn,

    /// <summary>
    ///     Sindhi
    /// </summary>
    [Description("Sindhi")] sd,

    /// <summary>
    ///     Sinhalese
    /// </summary>
    [Description("Sinhalese")] si,

    /// <summary>
    ///     Siswati
    /// </summary>
    [Description("Siswati")] ss,

    /// <summary>
    ///     Slovak
    /// </summary>
    [Description("Slovak")] sk_SK,

    /// <summary>
    ///     Slovenian
    /// </summary>
    [Description("Slovenian")] sl_SI,

    /// <summary>
    ///     Somali
    /// </summary>
    [Description("Somali")] so,

    /// <summary>
    ///     Spanish (Spain)
    /// </summary>
    [Description("Spanish (Spain)")] es_ES,

    /// <summary>
    ///     Spanish (Latin America
    /// </summary>
    [Description("Spanish (Latin America")] es_XL,

    /// <summary>
    ///     Spanish (Latin American)
    /// </summary>
    [Description("Spanish (Latin American)")] es_419,

    /// <summary>
    ///     Spanish
    /// </summary>
    [Description("Spanish")] es_LA,

    /// <summary>
    ///     Spanish (Argentina)
    /// </summary>
    [Description("Spanish (Argentina)")] es_AR,

    /// <summary>
    ///     Spanish (Bolivia)
    /// </summary>
    [Description("Spanish (Bolivia)")] es_BO,

    /// <summary>
    ///     Spanish (Chile)
    /// </summary>
    [Description("Spanish (Chile)")] es_CL,

    /// <summary>
    ///     Spanish (Colombia)
    /// </summary>
    [Description("Spanish (Colombia)")] es_CO,

    /// <summary>
    ///     Spanish (Costa Rica)
    /// </summary>
    [Description("Spanish (Costa Rica)")] es_CR,

    /// <summary>
    ///     Spanish (Dominican Republic
    /// </summary>
    [Description("Spanish (Dominican Republic")] es_DO,

    /// <summary>
    ///     Spanish (Ecuador)
    /// </summary>
    [Description("Spanish (Ecuador)")] es_EC,

    /// <summary>
    ///     Spanish (El Salvador)
    /// </summary>
    [Description("Spanish (El Salvador)")] es_SV,

    /// <summary>
    ///     Spanish (Guatemala)
    /// </summary>
    [Description("Spanish (Guatemala)")] es_GT,

    /// <summary>
    ///     Spanish (Honduras)
    /// </summary>
    [Description("Spanish (Honduras)")] es_HN,

    /// <summary>
    ///     Spanish (Mexican)
    /// </summary>
    [Description("Spanish (Mexican)")] es_MX,

    /// <summary>
    ///     Spanish (Nicaragua)
    /// </summary>
    [Description("Spanish (Nicaragua)")] es_NI,

    /// <summary>
    ///     Spanish (Panama)
    /// </summary>
    [Description("Spanish (Panama)")] es_PA,

    /// <summary>
    ///     Spanish (Paraguay)
    /// </summary>
    [Description("Spanish (Paraguay)")] es_PY,

    /// <summary>
    ///     Spanish (Peru)
    /// </summary>
    [Description("Spanish (Peru)")] es_PE,

    /// <summary>
    ///     Spanish (Puerto Rico)
    /// </summary>
    [Description("Spanish (Puerto Rico)")] es_PR,

    /// <summary>
    ///     Spanish (Uraguay)
    /// </summary>
    [Description("Spanish (Uraguay)")] es_UY,

    /// <summary>
    ///     Spanish (U.S.)
    /// </summary>
    [Description("Spanish (U.S.)")] es_US,

    /// <summary>
    ///     Spanish (Venezuela)
    /// </summary>
    [Description("Spanish (Venezuela)")] es_VE,

    /// <summary>
    ///     Sudanese
    /// </summary>
    [Description("Sudanese")] su,

    /// <summary>
    ///     Swahili
    /// </summary>
    [Description("Swahili")] sw_KE,

    /// <summary>
    ///     Swedish
    /// </summary>
    [Description("Swedish")] sv_SE,

    /// <summary>
    ///     Swedish (Finland)
    /// </summary>
    [Description("Swedish (Finland)")] sv_FI,

    /// <summary>
    ///     Tagalog
    /// </summary>
    [Description("Tagalog")] tl_PH,

    /// <summary>
    ///     Tajik
    /// </summary>
    [Description("Tajik")] tg,

    /// <summary>
    ///     Tamil
    /// </summary>
    [Description("Tamil")] ta,

    /// <summary>
    ///     Tatar
    /// </summary>
    [Description("Tatar")] tt,

    /// <summary>
    ///     Telugu
    /// </summary>
    [Description("Telugu")] te,

    /// <summary>
    ///     Thai
    /// </summary>
    [Description("Thai")] th_TH,

    /// <summary>
    ///     Tibetan
    /// </summary>
    [Description("Tibetan")] bo,

    /// <summary>
    ///     Tigrinya
    /// </summary>
    [Description("Tigrinya")] ti,

    /// <summary>
    ///     Tonga
    /// </summary>
    [Description("Tonga")] to,

    /// <summary>
    ///     Tsonga
    /// </summary>
    [Description("Tsonga")] ts,

    /// <summary>
    ///     Turkish
    /// </summary>
    [Description("Turkish")] tr_TR,

    /// <summary>
    ///     Turkmen
    /// </summary>
    [Description("Turkmen")] tk,

    /// <summary>
    ///     Twi
    /// </summary>
    [Description("Twi")] tw,

    /// <summary>
    ///     Uighur
    /// </summary>
    [Description("Uighur")] ug,

    /// <summary>
    ///     Ukrainian
    /// </summary>
    [Description("Ukrainian")] uk_UA,

    /// <summary>
    ///     Urdu
    /// </summary>
    [Description("Urdu")] ur,

    /// <summary>
    ///     Urdu (India)
    /// </summary>
    [Description("Urdu (India)")] ur_IN,

    /// <summary>
    ///     Urdu (Pakistan)
    /// </summary>
    [Description("Urdu (Pakistan)")] ur_PK,

    /// <summary>
    ///     Uzbek
    /// </summary>
    [Description("Uzbek")] uz,

    /// <summary>
    ///     Vietnamese
    /// </summary>
    [Description("Vietnamese")] vi_VN,

    /// <summary>
    ///     Volapuk
    /// </summary>
    [Description("Volapuk")] vo,

    /// <summary>
    ///     Welsh
    /// </summary>
    [Description("Welsh")] cy,

    /// <summary>
    ///     Wolof
    /// </summary>
    [Description("Wolof")] wo,

    /// <summary>
    ///     Xhosa
    /// </summary>
    [Description("Xhosa")] xh,

    /// <summary>
    ///     Yiddish
    /// </summary>
    [Description("Yiddish")] yi,

    /// <summary>
    ///     Yoruba
    /// </summary>
    [Description("Yoruba")] yo,

    /// <summary>
    ///     Zhuang
    /// </summary>
    [Description("Zhuang")] za,

    /// <summary>
    ///     Zulu
    /// </summary>
    [Description("Zulu")] zu
}
