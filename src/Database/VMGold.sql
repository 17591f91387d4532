-- VMGold back office database: the tables and views that the MI report classes read,
-- with only the columns that their queries name, in Jet DDL types.
-- A view (vw...) stands here as a plain table of the columns read.
-- Dates are kept as yyyy-MM-dd text.

CREATE TABLE vwPolicyDetails (
    PoliKey LONG, PoliNumb TEXT, PoliStatCode LONG, PaymMode TEXT, InstPrem DOUBLE, TaxOnPrem DOUBLE, TaxBene TEXT,
    SumAssu DOUBLE, Term LONG, PremTerm LONG, CommDate DATETIME, CompDate DATETIME, FUPDate DATETIME,
    MatuDate DATETIME, PremEndDate DATETIME, Nominee TEXT, OwnAgen BIT,
    InsuID LONG, InsuShorName TEXT, InsuName TEXT, ProdID LONG, ProdShorName TEXT, ProdTypeCode TEXT,
    SaleChanID LONG, BranShorName TEXT, AgenID LONG, AgenInit TEXT,
    MembID LONG, MembInde TEXT, MembName TEXT, MembLastName TEXT, MembSalutation TEXT, MembGender TEXT,
    MembBirtDate DATETIME, MembDefaLandLine TEXT, MembDefaMobi TEXT, MembPAName TEXT, MembPAMobi TEXT,
    GrouID LONG, GrouCode TEXT, GrouName TEXT, HeadName TEXT, HeadFullName TEXT, HeadSalutation TEXT,
    HowToAddress TEXT, HeadGender TEXT, HeadAddr1 TEXT, HeadAddr2 TEXT, HeadAddr3 TEXT, HeadAddr4 TEXT,
    HeadCity TEXT, HeadPinCode TEXT, HeadSubAreaID LONG, HeadSubAreaName TEXT, HeadBusiEmai TEXT,
    HeadDefaLandLine TEXT, HeadDefaMobi TEXT, HeadPAName TEXT, HeadPAMobi TEXT
);

CREATE TABLE vwLicPolicyDetails (
    PoliKey LONG, PoliNumb TEXT, Status TEXT, PaymMode TEXT, Premium DOUBLE, TaxOnPrem DOUBLE, TaxBene TEXT,
    SumAssu DOUBLE, Term LONG, PremTerm LONG, PremMont TEXT, CommDate DATETIME, FUPDate DATETIME,
    MatDate DATETIME, PremEndDate DATETIME, Nominee TEXT, AgencyCd TEXT,
    InsuID LONG, InsuShorName TEXT, InsuName TEXT, ProdID LONG, ProdShorName TEXT, BranShorName TEXT,
    MembID LONG, MembInde TEXT, MembName TEXT, MembSalutation TEXT, MembBirtDate DATETIME,
    MembDefaLandLine TEXT, MembDefaMobi TEXT, MembPAName TEXT, MembPAMobi TEXT,
    GrouID LONG, GrouCode TEXT, GrouName TEXT, HeadName TEXT, HeadFullName TEXT, HeadSalutation TEXT,
    HowToAddress TEXT, HeadGender TEXT, HeadAddr1 TEXT, HeadAddr2 TEXT, HeadAddr3 TEXT, HeadAddr4 TEXT,
    HeadCity TEXT, HeadPinCode TEXT, HeadSubAreaID LONG, HeadSubAreaName TEXT, HeadBusiEmai TEXT,
    HeadDefaLandLine TEXT, HeadDefaMobi TEXT, HeadPAName TEXT, HeadPAMobi TEXT
);

CREATE TABLE vwLICProposalDetails (
    PoliKey LONG, PoliNumb TEXT, PaymMode TEXT, Premium DOUBLE, TaxOnPrem DOUBLE, TaxBene TEXT,
    SumAssu DOUBLE, Term LONG, PremTerm LONG, CommDate DATETIME, FUPDate DATETIME, MatDate DATETIME,
    PremEndDate DATETIME, Nominee TEXT, AgencyCd TEXT,
    InsuID LONG, InsuShorName TEXT, InsuName TEXT, ProdID LONG, ProdShorName TEXT, BranShorName TEXT,
    MembID LONG, MembInde TEXT, MembName TEXT, MembSalutation TEXT, MembBirtDate DATETIME,
    GrouID LONG, GrouCode TEXT, GrouName TEXT, HeadFullName TEXT, HeadAddr1 TEXT, HeadAddr2 TEXT,
    HeadAddr3 TEXT, HeadAddr4 TEXT, HeadCity TEXT, HeadPinCode TEXT, HeadSubAreaName TEXT,
    HeadBusiEmai TEXT, HeadDefaLandLine TEXT, HeadDefaMobi TEXT
);

CREATE TABLE vwBaseMemberAddressTelephone (
    MembID LONG, MembInde TEXT, GrouID LONG, Salutation TEXT, ShorName TEXT, LastName TEXT, Gender TEXT,
    BirtDate DATETIME, DefaLandLine TEXT, DefaMobi TEXT, PAName TEXT, PAMobi TEXT
);

CREATE TABLE vwBaseGroupAddressTelephone (
    GrouID LONG, GrouCode TEXT, GrouName TEXT, Salutation TEXT, ShorName TEXT, FullName TEXT, NickName TEXT,
    HowToAddr TEXT, Gender TEXT, Addr1 TEXT, Addr2 TEXT, Addr3 TEXT, Addr4 TEXT, City TEXT, PinCode TEXT,
    SubAreaID LONG, SubAreaName TEXT, DefaLandLine TEXT, DefaMobi TEXT, BusiEmai TEXT, PAName TEXT, PAMobi TEXT
);

CREATE TABLE UCSaleChanMast (SaleChanID LONG, BranID LONG);

CREATE TABLE UCBranMast (BranID LONG);

CREATE TABLE UCGrouDeta (MembID LONG, GrouID LONG);

CREATE TABLE UXIntiMast (IntiID LONG, Type TEXT, Introduction TEXT, Conclusion TEXT);

CREATE TABLE UXPolicy (PoliKey LONG, PoliNumb TEXT, MembID LONG, InsuID LONG, AgenID LONG, SaleChanID LONG);

CREATE TABLE UXPoliPremSche (PoliKey LONG, DueDate DATETIME, PaymMode TEXT, InstPrem DOUBLE, TaxOnPrem DOUBLE, TaxBene TEXT);

CREATE TABLE UXPoliAnnuInfo (
    PoliKey LONG, AnnuStarDate DATETIME, AnnuMode TEXT, AnnuAmou DOUBLE, RemiDate DATETIME, MiniAnnuEndDate DATETIME
);

CREATE TABLE UXPremDepo (
    PoliKey LONG, DueFrom DATETIME, PaymMode TEXT, DateOfPaym DATETIME, NumbOfPrem LONG, Premium DOUBLE,
    LateFees DOUBLE, TotaAmou DOUBLE, Remarks TEXT
);

CREATE TABLE UXInsuMast (InsuID LONG, InsuShorName TEXT, InsuName TEXT);

CREATE TABLE UXAgenMast (AgenID LONG, AgenInit TEXT);

CREATE TABLE policies (
    PolicyNo TEXT, MembID LONG, Plan LONG, ComDate DATETIME, Term LONG, PremTerm LONG, Premium DOUBLE, Sum DOUBLE,
    AnnuMode TEXT, Annuity DOUBLE, AnnuOpti TEXT, MatDate DATETIME, FUPDate DATETIME, AgencyCd TEXT, Status TEXT
);

CREATE TABLE Plans (Plan LONG, PlanShortName TEXT);

CREATE TABLE ComsnOut (
    PolicyNo TEXT, DueDate DATETIME, Payment TEXT, DateofPay DATETIME, Premium DOUBLE, LateFee DOUBLE, Details TEXT
);
