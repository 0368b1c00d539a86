-- Substituto (stand-in) do banco da biblioteca do QC instalado, para o SqlServerStandIn: um banco novo do QC,
-- com as tabelas e colunas que a QCImportLib lê e grava. Todas as colunas são nvarchar(n), como o código as
-- trata; MENU_DESCR, CT_LIGACAO e as QC_DWG* são mais estreitas que 254, como num QC antigo.
CREATE TABLE BDLANGUAGE (LANG_KEY nvarchar(10), LANG_DESCR nvarchar(50), LANG_USE nvarchar(2));
CREATE TABLE BDNORMAS (NORM_KEY nvarchar(10), NORM_DESCR nvarchar(50));
CREATE TABLE BDDIC (DIC_KEY nvarchar(10), DIC_PROMPT nvarchar(30), DIC_WIDTH nvarchar(10), DIC_FLAG nvarchar(2), DIC_FIELD nvarchar(30));
CREATE TABLE BDMENUS (MENU_KEY nvarchar(10), MENU_NIVEL nvarchar(10), MENU_DESCR nvarchar(60), MENU_KEY_LANG nvarchar(2));
CREATE TABLE BDQC (QC_KEY nvarchar(10), QC_KEY_NOR nvarchar(10), QC_KEY_TAG nvarchar(10), QC_DWG nvarchar(20), QC_WIDTH nvarchar(20),
    QC_EXPLODE nvarchar(1), QC_LISTA nvarchar(1), QC_CONSIST nvarchar(1), QC_DWG_2D nvarchar(20), QC_DWG_3D nvarchar(20),
    QC_ROTA_AT nvarchar(1), QC_EQUIPO nvarchar(1), QC_DWG_UN nvarchar(20));
CREATE TABLE BDUSER (USER_KEY nvarchar(10));
CREATE TABLE BDTAGS (TAG_KEY nvarchar(10), TAG_DESCR nvarchar(50), TAG_PREFIX nvarchar(10), TAG_POSFIX nvarchar(10), TAG_DIGITS nvarchar(4), TAG_INC nvarchar(4));
CREATE TABLE BDTIPOCOMP (COMP_KEY nvarchar(10), TIPO_KEY nvarchar(4));
CREATE TABLE BDVINCL (VL_KEY_A nvarchar(10), VL_KEY_B nvarchar(10), VL_QTDE nvarchar(10), VL_USAR_REP nvarchar(1));
CREATE TABLE BDCTOS (CT_KEY nvarchar(10), CT_KEY_A nvarchar(10), CT_KEY_B nvarchar(10), CT_LIGACAO nvarchar(30));

INSERT INTO BDLANGUAGE (LANG_KEY, LANG_DESCR, LANG_USE) VALUES ('1', 'Portugues', '1');
INSERT INTO BDLANGUAGE (LANG_KEY, LANG_DESCR, LANG_USE) VALUES ('2', 'English', '1');
INSERT INTO BDNORMAS (NORM_KEY, NORM_DESCR) VALUES ('1', 'IEC');
INSERT INTO BDNORMAS (NORM_KEY, NORM_DESCR) VALUES ('2', 'ANSI');
