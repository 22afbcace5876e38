-- Schema of the etterem database: every table and column that the SQL of tableload reads or
-- writes, and the one szinkron row of id counters.

CREATE TABLE asztal (
  asztalid BIGINT NOT NULL PRIMARY KEY,
  nev VARCHAR(100),
  szek INT
);

CREATE TABLE asztal_rendeles (
  asztalrendelesid BIGINT NOT NULL PRIMARY KEY,
  asztal_id BIGINT,
  kezdoido DATETIME,
  vegeido DATETIME,
  status INT,
  szekszam INT,
  szervizdij DOUBLE,
  kedvezmeny_id BIGINT,
  vip_id BIGINT,
  virt_nev VARCHAR(100),
  aktivelvitel INT,
  hazhoz_tipus INT,
  mohuvonalkodok TEXT,
  kiosk_vonalkod VARCHAR(100),
  elonyugta_penznem BIGINT,
  elonyugta_nyomdb INT,
  hazhozfutar_id BIGINT,
  hazhozcim_id BIGINT,
  aktiv_kor INT,
  kaszino_uuid VARCHAR(100),
  rendeles_szam VARCHAR(100),
  invoiced INT,
  hazhoz_szamlacim VARCHAR(255),
  munkanap_id BIGINT,
  zaras_osszeg DOUBLE,
  syncfel INT
);

CREATE TABLE vip_ugyfel (
  ugyfelid BIGINT NOT NULL PRIMARY KEY,
  szemely_id BIGINT,
  szemelyzet INT,
  kedvezmeny BIGINT,
  vipinaktiv INT
);

CREATE TABLE vip_szemely (
  szemelyid BIGINT NOT NULL PRIMARY KEY,
  nev VARCHAR(100)
);

CREATE TABLE rendeles (
  rendelesid BIGINT NOT NULL PRIMARY KEY,
  asztal_rendeles_id BIGINT,
  termek_id BIGINT,
  ter_ki_id BIGINT,
  termek_db DOUBLE,
  termek_ar DOUBLE,
  fizetett_ar DOUBLE,
  modosito_osszeg DOUBLE,
  szek_id INT,
  elvitel INT,
  rendelesido DATETIME,
  fizetve INT,
  menu_id BIGINT,
  menu_db DOUBLE,
  kedvezmeny_id BIGINT,
  kedvezmeny_osszeg DOUBLE,
  modositok TEXT,
  extra_modos TEXT,
  nyomt INT,
  kor_szam INT,
  r_tarifa VARCHAR(100),
  tar_start INT,
  tar_ido INT,
  vevohivo VARCHAR(100),
  kds_megkapta INT,
  kds_kiadva INT,
  rafaertek DOUBLE,
  user_id BIGINT,
  rkapcsid BIGINT,
  rrepohar INT,
  rtermekszerviz INT,
  storno_id BIGINT,
  syncfel INT,
  KEY (asztal_rendeles_id)
);

CREATE TABLE termek_kiszereles (
  termekkiszerelesid BIGINT NOT NULL PRIMARY KEY,
  kiszereles_id BIGINT
);

CREATE TABLE kiszereles (
  kiszerelesid BIGINT NOT NULL PRIMARY KEY,
  kiszerelesnev VARCHAR(50)
);

CREATE TABLE termek (
  termekid BIGINT NOT NULL PRIMARY KEY,
  termek_nev VARCHAR(255),
  afa_id BIGINT,
  szulo BIGINT,
  kapkedvez INT,
  idoszakos_ar DOUBLE,
  repohar INT,
  jegy INT,
  termekszerviz INT,
  drs INT
);

CREATE TABLE afa (
  afaid BIGINT NOT NULL PRIMARY KEY,
  afa_nev VARCHAR(100),
  afa_ertek DOUBLE,
  eafa_ertek DOUBLE
);

CREATE TABLE rendeles_modositok (
  rendelesmodositokid BIGINT NOT NULL PRIMARY KEY,
  rendeles_id BIGINT,
  modosito_id BIGINT,
  modcsoportmod_id BIGINT,
  mod_ar DOUBLE,
  mod_darab INT,
  invalid INT,
  asztal_rendeles_id BIGINT,
  syncfel INT,
  KEY (rendeles_id)
);

CREATE TABLE modositok (
  modositoid BIGINT NOT NULL PRIMARY KEY,
  modosito_nev VARCHAR(255),
  modosito_tipus INT,
  modosito_mennyiseg DOUBLE
);

CREATE TABLE kedvezmeny (
  kedvezmenyid BIGINT NOT NULL PRIMARY KEY,
  kedvezmeny_nev VARCHAR(100),
  valid INT
);

CREATE TABLE kedvezmeny_kategoria (
  kedvezmeny_id BIGINT NOT NULL,
  kategoria_id BIGINT NOT NULL,
  kedvezmeny_szazalek DOUBLE,
  PRIMARY KEY (kedvezmeny_id, kategoria_id)
);

CREATE TABLE kategoria (
  kategoriaid BIGINT NOT NULL PRIMARY KEY,
  kategoriaszulo BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE user (
  userid BIGINT NOT NULL PRIMARY KEY,
  nev VARCHAR(100)
);

CREATE TABLE szinkron (
  asztal_rendeles BIGINT NOT NULL DEFAULT 0,
  rendeles BIGINT NOT NULL DEFAULT 0,
  asztal_rendeles_szamlak BIGINT NOT NULL DEFAULT 0,
  rendeles_kifizetes BIGINT NOT NULL DEFAULT 0,
  borravalo BIGINT NOT NULL DEFAULT 0,
  asztal_rendeles_kupon BIGINT NOT NULL DEFAULT 0,
  rendeles_szamlak BIGINT NOT NULL DEFAULT 0,
  storno BIGINT NOT NULL DEFAULT 0,
  rendeles_blokk BIGINT NOT NULL DEFAULT 0,
  tulajdonsag_vendeg BIGINT NOT NULL DEFAULT 0,
  asztal_rendeles_nevek BIGINT NOT NULL DEFAULT 0,
  asztal_rendeles_korok BIGINT NOT NULL DEFAULT 0,
  errorlog BIGINT NOT NULL DEFAULT 0,
  vip_tranzakcio BIGINT NOT NULL DEFAULT 0,
  fruitlog BIGINT NOT NULL DEFAULT 0,
  hazhoz_futartranzakcio BIGINT NOT NULL DEFAULT 0,
  rendeles_szamlak_afa BIGINT NOT NULL DEFAULT 0,
  hazhoz_netpincer BIGINT NOT NULL DEFAULT 0,
  hazhoz_wolt BIGINT NOT NULL DEFAULT 0,
  rendeles_modositok BIGINT NOT NULL DEFAULT 0,
  hazhoz_honlap BIGINT NOT NULL DEFAULT 0
);
INSERT INTO szinkron () VALUES ();

CREATE TABLE fruitlog (
  fruitlogid BIGINT NOT NULL PRIMARY KEY,
  user_id BIGINT,
  helyszin_id BIGINT,
  gep_id BIGINT,
  munkanap_id BIGINT,
  asztal_id BIGINT,
  hivatkozas_id BIGINT,
  datum DATETIME,
  tipus VARCHAR(50),
  field1 VARCHAR(255),
  field2 VARCHAR(255),
  field3 VARCHAR(255),
  asztal_rendeles_id BIGINT
);

CREATE TABLE rendeles_szamlak (
  szamlakid BIGINT NOT NULL PRIMARY KEY,
  sz_asztal_rendeles_id BIGINT,
  nyomtatkep TEXT,
  afabontas TEXT,
  helyszin_id BIGINT,
  gep_id BIGINT,
  user_id BIGINT,
  munkanap_id BIGINT,
  datum DATETIME,
  szamla_vegosszeg DOUBLE,
  fp_tranzakcioszam VARCHAR(100),
  okeoke_tranzakcioszam VARCHAR(100),
  hp_tranzakcioszam VARCHAR(100),
  prior_tranzakcioszam VARCHAR(100),
  vegossz TEXT,
  fizetoeszkozok TEXT,
  roomguest VARCHAR(100),
  roomnumber VARCHAR(100),
  szamla_kerekites DOUBLE,
  nktakrsz VARCHAR(100),
  jegyszamla INT,
  otp_tranzakcioszam VARCHAR(100)
);

CREATE TABLE rendeles_szamlak_afa (
  szamlakafaid BIGINT NOT NULL PRIMARY KEY,
  szamla_afaszamlakid BIGINT,
  szamla_afaasztalrendelesid BIGINT,
  szamla_afaid BIGINT,
  szamla_afa_tipus INT,
  szamla_afa_osszeg DOUBLE,
  szamla_afa_ertek DOUBLE
);

CREATE TABLE asztal_rendeles_szamlak (
  asztrend_szamlak BIGINT NOT NULL PRIMARY KEY,
  x_asztal_rendeles_id BIGINT,
  x_rendeles_szamlak_id BIGINT
);

CREATE TABLE rendeles_kifizetes (
  rendkifid BIGINT NOT NULL PRIMARY KEY,
  rendkifiz_osszeg DOUBLE,
  penznem BIGINT,
  asztal_rendeles_id BIGINT,
  gep_id BIGINT,
  rendeles_kifizetes_datum DATETIME,
  user_id BIGINT,
  szamlak_id BIGINT,
  rk_transzam VARCHAR(100)
);

CREATE TABLE borravalo (
  borravaloid BIGINT NOT NULL PRIMARY KEY,
  borravalo_osszeg DOUBLE,
  penznem BIGINT,
  asztal_rendeles_id BIGINT,
  gep_id BIGINT,
  user_id BIGINT,
  szamlak_id BIGINT
);

CREATE TABLE fizetoeszkoz (
  fizetoeszkozid BIGINT NOT NULL PRIMARY KEY,
  hosszunev VARCHAR(100),
  rovidnev VARCHAR(20)
);

CREATE TABLE printer_sablon (
  printersablonid BIGINT NOT NULL PRIMARY KEY,
  termek_id TEXT
);
