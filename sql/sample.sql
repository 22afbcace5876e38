-- Sample rows for the example, on top of etterem.sql: one open order (id 1) on table 1 with
-- three items, one of them with a paid modifier, and payment method 1.

INSERT INTO afa (afaid, afa_nev, afa_ertek, eafa_ertek) VALUES (1, 'Altalanos', 27, 27), (2, 'Etel', 5, 5);
INSERT INTO kategoria (kategoriaid, kategoriaszulo) VALUES (10, 0);
INSERT INTO kiszereles (kiszerelesid, kiszerelesnev) VALUES (1, 'adag'), (2, 'pohar');
INSERT INTO termek (termekid, termek_nev, afa_id, szulo, kapkedvez) VALUES
  (100, 'Gulyasleves', 2, 10, 1),
  (101, 'Limonade', 1, 10, 1);
INSERT INTO termek_kiszereles (termekkiszerelesid, kiszereles_id) VALUES (1000, 1), (1001, 2);
INSERT INTO modositok (modositoid, modosito_nev, modosito_tipus, modosito_mennyiseg) VALUES (1, 'Extra kenyer', 0, 0);
INSERT INTO user (userid, nev) VALUES (1, 'Pincer');
INSERT INTO asztal (asztalid, nev, szek) VALUES (1, 'Asztal 1', 4);
INSERT INTO fizetoeszkoz (fizetoeszkozid, hosszunev, rovidnev) VALUES (1, 'Keszpenz', 'Ft');

INSERT INTO asztal_rendeles (asztalrendelesid, asztal_id, kezdoido, status, szekszam) VALUES (1, 1, NOW(), NULL, 2);
INSERT INTO rendeles (rendelesid, asztal_rendeles_id, termek_id, ter_ki_id, termek_db, termek_ar, modosito_osszeg, szek_id, rendelesido, user_id, kor_szam) VALUES
  (1, 1, 100, 1000, 2, 1500, 200, 1, NOW(), 1, 0),
  (2, 1, 101, 1001, 1, 800, NULL, 1, NOW(), 1, 0),
  (3, 1, 101, 1001, 2, 800, NULL, 2, NOW(), 1, 0);
INSERT INTO rendeles_modositok (rendelesmodositokid, rendeles_id, modosito_id, mod_ar, mod_darab) VALUES (1, 1, 1, 200, 1);
