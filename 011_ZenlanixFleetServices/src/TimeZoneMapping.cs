namespace Zenlanix.Fleet.Services
{
    /// <summary>
    /// Maps Windows time-zone ids to IANA zone names. The block comment is a hand-written reference
    /// and the code does not read it.
    /// </summary>
    public static class TimeZoneMapping
    {
        /*
         * Microsoft Timezone : # 2-Deligted Timezone # 3-Default Local Timezone
         * 
                (UTC-12:00) International Date Line West ##Etc/GMT+12
                (UTC-11:00) Coordinated Universal Time-11#Etc/GMT+11||Pacific/Midway
                (UTC-10:00) Aleutian Islands##America/Adak
                (UTC-10:00) Hawaii## Pacific/Honolulu || US/Hawaii
                (UTC-09:30) Marquesas Islands##Pacific/Marquesas
                (UTC-09:00) Alaska## America/Anchorage
                (UTC-09:00) Coordinated Universal Time-09#America/Metlakatla|America/Juneau||US/Alaska
                (UTC-08:00) Baja California##America/Tijuana|America/Santa_Isabel
                (UTC-08:00) Coordinated Universal Time-08##Etc/GMT+8
                (UTC-08:00) Pacific Time (US & Canada)## America/Los_Angeles|US/Pacific
                (UTC-08:00) Pitcairn Islands##Pacific/Pitcairn
                (UTC-07:00) Arizona## America/Phoenix|US/Arizona
                (UTC-07:00) Chihuahua, La Paz, Mazatlan##America/Chihuahua
                (UTC-07:00) Mountain Time (US & Canada)## America/Boise
                (UTC-07:00) Yukon##America/Whitehorse
                (UTC-06:00) Central America#America/Guatemala||America/Costa_Rica
                (UTC-06:00) Central Time (US & Canada)## America/Chicago|US/Central
                (UTC-06:00) Easter Island##Pacific/Easter||Chile/EasterIsland
                (UTC-06:00) Guadalajara, Ciudad de Mexico, Monterrey##America/Mexico_City
                (UTC-06:00) Saskatchewan##America/Regina|America/Swift_Current|Canada/Saskatchewan
                (UTC-05:00) Bogota, Lima, Quito, Rio Branco
                    ##America/Bogota|America/Lima|America/Eirunepe ||EST|EST5EDT
                (UTC-05:00) Eastern Time(US & Canada) ## America/New_York || US/Eastern
                (UTC-05:00) Indiana(East) ## America/Indiana/Marengo|America/Indiana/Vevay
                (UTC-05:00) Turks and Caicos ## America/Grand_Turk
                (UTC-04:00) Asuncion ## -------------
                (UTC-04:00) Atlantic Time(US & Canada) ## America/New_York
                (UTC-04:00) Caracas    ## |America/Caracas 
                (UTC-04:00) Cuiaba ## -------------
                (UTC-04:00) Georgetown, La Paz, Manaus, San Juan
                    ##America/Manaus || America/La_Paz ||America/Caracas|America/Aruba||HST
                (UTC-04:00) Santiago ##America/Santiago ||Chile/Continental
                (UTC-04:00) Turks and Caicos
                (UTC-03:30) Newfoundland ##America/St_Johns||Canada/Newfoundland
                (UTC-03:00) Araguaina
                (UTC-03:00) Brasilia  ##America/Sao_Paulo
                (UTC-03:00) Cayenne, Fortaleza
                (UTC-03:00) City of Buenos Aires
                (UTC-03:00) Greenland ##America/Godthab
                (UTC-03:00) Montevideo ##America/Montevideo
                (UTC-03:00) Punta Arenas
                (UTC-03:00) Saint Pierre and Miquelon ##America/Godthab|America/Miquelon
                (UTC-03:00) Salvador

                (UTC-02:00) Coordinated Universal Time â€“ 02##Etc/GMT+2
                (UTC-02:00) Mid - Atlantic ## Atlantic/South_Georgia

                (UTC-01:00) Azores ##Atlantic/Azores
                (UTC-01:00) Cabo Verde Is.## Atlantic/Cape_Verde
                (UTC) Coordinated Universal Time
                (UTC+00:00) Monrovia, Reykjavik ##Africa/Monrovia | Africa/Abidjan | Africa/Dakar | Greenwich
                (UTC+00:00) Dublin, Edinburgh, Lisbon, London
                (UTC+00:00) Sao Tome##-------
                (UTC+01:00) Casablanca## Africa/Casablanca
                (UTC+01:00) West Central Africa
                (UTC+02:00) Windhoek
                (UTC+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague
                (UTC+01:00) Brussels, Copenhagen, Madrid, Paris    ##Europe/Belgrade | Europe/Brussels
                (UTC+01:00) Sarajevo, Skopje, Warsaw, Zagreb       ##Europe/Warsaw
                (UTC+02:00) Amman
                (UTC+02:00) Athens, Bucharest                      ##Europe/Athens|Europe/Bucharest
                (UTC+02:00) Beirut ##Asia/Beirut
                (UTC+02:00) Cairo
                (UTC+02:00) Chisinau
                (UTC+03:00) Damascus
                (UTC+02:00) Gaza, Hebron                         ##Asia/Tel_Aviv|Asia/Jerusalem|Israel
                (UTC+02:00) Harare, Pretoria                     ##Africa/Johannesburg
                (UTC+02:00) Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius ##Europe/Kiev | Europe/Skopjee
                (UTC+03:00) Istanbul
                (UTC+02:00) Jerusalem ##America/Atiqa
                (UTC+02:00) Juba
                (UTC+02:00) Kaliningrad ##-------
                (UTC+03:00) Khartoum ## Africa/Khartoum
                (UTC+02:00) Minsk ##Europe/Belarus|Europe/Moscow
                (UTC+03:00) Nairobi  ## Africa/Nairobi
                (UTC+02:00) Tripoli ## Europe/Kaliningrad

                (UTC+03:00) Baghdad
                (UTC+03:00) Kuwait
                (UTC+03:30) Tehran
                (UTC+03:00) Moscow ## Europe/Moscow
                (UTC+03:00) Saint Petersburg
                (UTC+03:00) Volgograd
                (UTC+04:00) Abu Dhabi, Muscat
                (UTC+04:00) Astrakhan, Ulyanovsk
                (UTC+04:30) Kabul
                (UTC+05:00) Ashgabat, Tashkent
                (UTC+05:00) Ekaterinburg  ##Asia/Yekaterinburg
                (UTC+05:00) Islamabad, Karachi
                (UTC+05:45) Kathmandu
                (UTC+05:30) Sri Jayawardenepura
                (UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi   ##Asia/Calcutta[port blair too]|Asia/Colombo|Asia/Kolkata
                (UTC+06:00) Astana
                (UTC+06:00) Dhaka
                (UTC+06:30) Yangon (Rangoon)
                (UTC+06:00) Novosibirsk
                (UTC+07:00) Barnaul, Gorno-Altaysk
                (UTC+07:00) Tomsk
                (UTC+07:00) Bangkok, Hanoi, Jakarta
                (UTC+07:00) Christmas Island
                (UTC+07:00) Krasnoyarsk  ##Asia/Krasnoyarsk
                (UTC+08:00) Beijing, Chongqing, Hong Kong, Urumqi
                (UTC+08:00) Perth
                (UTC+08:00) Irkutsk ## Asia/Irkutsk ||Asia/Harbin
                (UTC+09:00) Eucla   ## Australia/Eucla
                (UTC+09:00) Osaka, Sapporo, Tokyo
                (UTC+09:00) Pyongyang
                (UTC+09:00) Seoul
                (UTC+09:00) Yakutsk  ## Asia/Yuzhno_Sakhalinsk|Asia/Yakutsk
                (UTC+09:30) Darwin
                (UTC+09:30) Adelaide
                (UTC+10:00) Brisbane, Port Moresby ## Pacific/Port_Moresby
                (UTC+10:00) Canberra, Melbourne, Sydney
                (UTC+10:00) Guam ## Pacific/Guam
                (UTC+10:00) Hobart
                (UTC+10:00) Vladivostok ## Asia/Vladivostok

                (UTC+10:30) Lord Howe Island ## Australia/Lord_Howe

                (UTC+11:00) Bougainville Island  ##Asia/Srednekolymsk
                (UTC+11:00) Chokurdakh # Asia/Srednekolymsk

                (UTC+11:00) New Caledonia
                (UTC+11:00) Norfolk Island
                (UTC+11:00) Sakhalin
                (UTC+11:00) Solomon Is.
                (UTC+11:00) Srednekolymsk ## Asia/Srednekolymsk|Asia/Magadan
                (UTC+12:00) Auckland, Wellington ##Pacific/Auckland
                (UTC+12:00) Coordinated Universal Time+12 ##Etc/GMT-12
                (UTC+12:00) Fiji ## Pacific/Fiji
                (UTC+12:00) Anadyr, Petropavlovsk-Kamchatsku ##Asia/Anadyr|Asia/Kamchatka

                (UTC+12:45) Chatham Islands ## Pacific/Chatham

                (UTC+13:00) Nukuâ€™alofa ## Pacific/Tongatapu
                (UTC+13:00) Coordinated Universal Time+13
                (UTC+13:00) Samoa       ##Pacific/Apia|Pacific/Enderbury
                (UTC+14:00) Kiritimati Island ## Pacific/Kiritimati

                * */

        //Set the windows timezone information to non-dst id look up hashtable
        private static readonly string[] TimeZones = new string[] {
"Dateline Standard Time,,",
"UTC-11,Pacific/Pago_Pago,Pacific/Samoa",
"Hawaiian Standard Time,Pacific/Honolulu,US/Hawaii",
"Aleutian Standard Time,America/Adak,US/Aleutian",
"Marquesas Standard Time,Pacific/Marquesas,Pacific/Marquesas",
"UTC-09,Pacific/Gambier,Etc/GMT+9",
"Alaskan Standard Time,America/Juneau,America/Juneau",
"Pacific Standard Time (Mexico),America/Santa_Isabel,America/Santa_Isabel",
"UTC-08,Pacific/Pitcairn,Etc/GMT+8",
"Pacific Standard Time,America/Los_Angeles,America/Los_Angeles",
"US Mountain Standard Time,America/Phoenix,America/Phoenix",
"Mountain Standard Time (Mexico),America/Chihuahua,America/Chihuahua",
"Mountain Standard Time,America/Denver,America/Denver",
"Yukon Standard Time,America/Whitehorse,America/Whitehorse",
"Central America Standard Time,America/Guatemala,America/Guatemala",
"Central Standard Time,America/Chicago,America/Chicago",
"Easter Island Standard Time,Pacific/Easter,Chile/EasterIsland",
"Central Standard Time (Mexico),America/Monterrey,America/Monterrey",
"Canada Central Standard Time,America/Regina,America/Regina",
"Eastern Standard Time,America/New_York,America/New_York",
"Eastern Standard Time (Mexico),America/Cancun,America/Cancun",
"US Eastern Standard Time,America/Indiana/Indianapolis,America/Indiana/Indianapolis",
"Cuba Standard Time,America/Havana,America/Havana",
"SA Pacific Standard Time,America/Eirunepe,America/Eirunepe",
"Haiti Standard Time,America/Port-au-Prince,America/Port-au-Prince",
"Turks And Caicos Standard Time,America/Grand_Turk,America/Grand_Turk",
"SA Western Standard Time,America/Manaus,America/Manaus",
"Paraguay Standard Time,America/Asuncion,America/Asuncion",
"Venezuela Standard Time,America/Caracas,America/Caracas",
"Pacific SA Standard Time,America/Santiago,America/Santiago",
"Atlantic Standard Time,Atlantic/Bermuda,Atlantic/Bermuda",
"Central Brazilian Standard Time,America/Cuiaba,America/Cuiaba",
"Newfoundland Standard Time,America/St_Johns,Canada/Newfoundland",
"SA Eastern Standard Time,America/Cayenne,America/Cayenne",
"Saint Pierre Standard Time,America/Miquelon,America/Miquelon",
"E. South America Standard Time,America/Sao_Paulo,America/Sao_Paulo",
"Argentina Standard Time,America/Araguaina,America/Araguaina",
"Greenland Standard Time,America/Godthab,America/Godthab",
"Bahia Standard Time,America/Bahia,America/Bahia",
"Montevideo Standard Time,America/Montevideo,America/Montevideo",
"Magallanes Standard Time,America/Punta_Arenas,America/Punta_Arenas",
"Tocantins Standard Time,America/Araguaina,America/Araguaina",
"Mid-Atlantic Standard Time,Atlantic/South_Georgia,Atlantic/South_Georgia",
"UTC-02,America/Noronha,America/Noronha",
"Azores Standard Time,Atlantic/Azores,Atlantic/Azores",
"Cape Verde Standard Time,Atlantic/Cape_Verde,Atlantic/Cape_Verde",
"UTC,Africa/Abidjan,UTC",
"Sao Tome Standard Time,Africa/Sao_Tome,Africa/Sao_Tome",
"Greenwich Standard Time,Africa/Monrovia,Africa/Monrovia",
"GMT Standard Time,Europe/London,Europe/London",
"Morocco Standard Time,Africa/Casablanca,Africa/Casablanca",
"W. Central Africa Standard Time,Africa/Bangui,Africa/Bangui",
"Romance Standard Time,Europe/Brussels,Europe/Brussels",
"Central European Standard Time,Europe/Sarajevo,Europe/Sarajevo",
"Central Europe Standard Time,Europe/Belgrade,Europe/Belgrade",
"W. Europe Standard Time,Europe/Amsterdam,Europe/Amsterdam",
"West Bank Standard Time,Asia/Gaza,Asia/Gaza",
"Kaliningrad Standard Time,Europe/Kaliningrad,Europe/Kaliningrad",
"South Africa Standard Time,Africa/Harare,Africa/Harare",
"Sudan Standard Time,Africa/Khartoum,Africa/Khartoum",
"E. Europe Standard Time,Europe/Chisinau,Europe/Chisinau",
"Syria Standard Time,Asia/Damascus,Asia/Damascus",
"Jordan Standard Time,Asia/Amman,Asia/Amman",
"Egypt Standard Time,Africa/Cairo,Africa/Cairo",
"South Sudan Standard Time,Africa/Juba,Africa/Juba",
"Namibia Standard Time,Africa/Windhoek,Africa/Windhoek",
"Libya Standard Time,Africa/Tripoli,Africa/Tripoli",
"Israel Standard Time,Asia/Jerusalem,Asia/Jerusalem",
"Middle East Standard Time,Asia/Beirut,Asia/Beirut",
"FLE Standard Time,Europe/Kiev,Europe/Kiev",
"GTB Standard Time,Europe/Athens,Europe/Athens",
"Turkey Standard Time,Europe/Istanbul,Europe/Istanbul",
"Volgograd Standard Time,Europe/Volgograd,Europe/Volgograd",
"E. Africa Standard Time,Africa/Nairobi,Africa/Nairobi",
"Arabic Standard Time,Asia/Baghdad,Asia/Baghdad",
"Belarus Standard Time,Europe/Minsk,Europe/Minsk",
"Arab Standard Time,Asia/Kuwait,Asia/Kuwait",
"Russian Standard Time,Europe/Moscow,Europe/Moscow",
"Iran Standard Time,Asia/Tehran,Asia/Tehran",
"Russia Time Zone 3,Europe/Samara,Europe/Samara",
"Caucasus Standard Time,Asia/Yerevan,Asia/Yerevan",
"Azerbaijan Standard Time,Asia/Baku,Asia/Baku",
"Georgian Standard Time,Asia/Tbilisi,Asia/Tbilisi",
"Saratov Standard Time,Europe/Saratov,Europe/Saratov",
"Mauritius Standard Time,Indian/Mauritius,Indian/Mauritius",
"Arabian Standard Time,Asia/Muscat,Asia/Muscat",
"Astrakhan Standard Time,Europe/Ulyanovsk,Europe/Ulyanovsk",
"Afghanistan Standard Time,Asia/Kabul,Asia/Kabul",
"Pakistan Standard Time,Asia/Karachi,Asia/Karachi",
"Qyzylorda Standard Time,Asia/Qyzylorda,Asia/Qyzylorda",
"Ekaterinburg Standard Time,Asia/Yekaterinburg,Asia/Yekaterinburg",
"West Asia Standard Time,Asia/Ashgabat,Asia/Ashgabat",
"Sri Lanka Standard Time,Asia/Colombo,Asia/Colombo",
"India Standard Time,Asia/Calcutta,Asia/Calcutta",
"Nepal Standard Time,Asia/Kathmandu,Asia/Kathmandu",
"Bangladesh Standard Time,Asia/Dhaka,Asia/Dhaka",
"Omsk Standard Time,Asia/Omsk,Asia/Omsk",
"Central Asia Standard Time,Asia/Almaty,Asia/Almaty",
"Myanmar Standard Time,Asia/Yangon,Asia/Yangon",
"North Asia Standard Time,Asia/Novosibirsk,Asia/Novosibirsk",
"Altai Standard Time,Asia/Barnaul,Asia/Barnaul",
"Tomsk Standard Time,Asia/Tomsk,Asia/Tomsk",
"N. Central Asia Standard Time,Asia/Novosibirsk,Asia/Novosibirsk",
"SE Asia Standard Time,Asia/Bangkok,Asia/Bangkok",
"W. Mongolia Standard Time,Asia/Hovd,Asia/Hovd",
"Ulaanbaatar Standard Time,Asia/Ulaanbaatar,Asia/Ulaanbaatar",
"North Asia East Standard Time,Asia/Irkutsk,Asia/Irkutsk",
"China Standard Time,Asia/Chongqing,Asia/Chongqing",
"Taipei Standard Time,Asia/Taipei,Asia/Taipei",
"Singapore Standard Time,Asia/Singapore,Asia/Singapore",
"W. Australia Standard Time,Australia/Perth,Australia/Perth",
"Aus Central W. Standard Time,Australia/Eucla,Australia/Eucla",
"Tokyo Standard Time,Asia/Tokyo,Asia/Tokyo",
"North Korea Standard Time,Asia/Pyongyang,Asia/Pyongyang",
"Transbaikal Standard Time,Asia/Chita,Asia/Chita",
"Yakutsk Standard Time,Asia/Yakutsk,Asia/Yakutsk",
"Korea Standard Time,Asia/Seoul,Asia/Seoul",
"AUS Central Standard Time,Australia/Darwin,Australia/Darwin",
"Cen. Australia Standard Time,Australia/Adelaide,Australia/Adelaide",
"West Pacific Standard Time,Pacific/Port_Moresby,Pacific/Port_Moresby",
"AUS Eastern Standard Time,Australia/Melbourne,Australia/Melbourne",
"E. Australia Standard Time,Australia/Brisbane,Australia/Brisbane",
"Vladivostok Standard Time,Asia/Vladivostok,Asia/Vladivostok",
"Tasmania Standard Time,Australia/Hobart,Australia/Hobart",
"Lord Howe Standard Time,Australia/Lord_Howe,Australia/Lord_Howe",
"Russia Time Zone 10,Asia/Sakhalin,Asia/Sakhalin",
"Bougainville Standard Time,Pacific/Bougainville,Pacific/Bougainville",
"Central Pacific Standard Time,Pacific/Guadalcanal,Pacific/Guadalcanal",
"Sakhalin Standard Time,Asia/Sakhalin,Asia/Sakhalin",
"Norfolk Standard Time,Pacific/Norfolk,Pacific/Norfolk",
"Magadan Standard Time,Asia/Magadan,Asia/Magadan",
"UTC+12,Pacific/Tarawa,Etc/GMT-12",
"New Zealand Standard Time,Pacific/Auckland,Pacific/Auckland",
"Kamchatka Standard Time,Asia/Kamchatka,Asia/Kamchatka",
"Fiji Standard Time,Pacific/Fiji,Pacific/Fiji",
"Russia Time Zone 11,Asia/Kamchatka,Asia/Kamchatka",
"Chatham Islands Standard Time,Pacific/Chatham,Pacific/Chatham",
"Tonga Standard Time,Pacific/Tongatapu,Pacific/Tongatapu",
"UTC+13,Pacific/Apia,Etc/GMT-13",
"Samoa Standard Time,Pacific/Apia,Pacific/Apia",
"Line Islands Standard Time,Pacific/Kiritimati,Etc/GMT-14"};
    }
}
