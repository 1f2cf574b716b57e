-- Services.DAL database (SQL Server; batches separated by GO)

-- dispatch orders (派车单)
CREATE TABLE dbo.TB_TransTruckInfo (
    PC_NO VARCHAR(30) NOT NULL PRIMARY KEY,
    PC_DATE DATETIME NULL,
    PC_LONG_SHORT VARCHAR(10) NULL,
    PC_OPT_TYPE VARCHAR(10) NULL,
    PC_TRUCK_TYPE NVARCHAR(50) NULL,
    PC_TYPE NVARCHAR(50) NULL,
    PC_HIGH_TYPE NVARCHAR(50) NULL,
    PC_STATUS VARCHAR(2) NULL,
    PC_BussinType NVARCHAR(20) NULL,
    PC_Next_NO VARCHAR(30) NULL,
    PC_Pick_NO VARCHAR(30) NULL,
    PC_BeginName NVARCHAR(50) NULL,
    PC_TransName NVARCHAR(50) NULL,
    PC_EndName NVARCHAR(50) NULL,
    PC_IN_STOCK NVARCHAR(50) NULL,
    PC_OUT_STOCK NVARCHAR(50) NULL,
    PC_Trans_STOCK NVARCHAR(50) NULL,
    PC_INOUT_CARGO_NO VARCHAR(50) NULL,
    PC_RETURN_AddGood VARCHAR(10) NULL,
    PC_PickDeli_CarNoFlag VARCHAR(10) NULL,
    PC_OneTruckFlag VARCHAR(10) NULL,
    PC_PickCont_Flag VARCHAR(10) NULL,
    PC_PickContDesc NVARCHAR(500) NULL,
    PC_OPT_Info NVARCHAR(500) NULL,
    PC_PickAddrInfo NVARCHAR(500) NULL,
    PC_Pick_Person NVARCHAR(50) NULL,
    PC_Pick_Tel NVARCHAR(50) NULL,
    PC_DeliAddrInfo NVARCHAR(500) NULL,
    PC_Deli_Person NVARCHAR(50) NULL,
    PC_Deli_Tel NVARCHAR(50) NULL,
    PC_Plan_StartDateTime DATETIME NULL,
    PC_Plan_ArriveDateTime DATETIME NULL,
    PC_StartDateTime DATETIME NULL,
    PC_TransArriveDateTime DATETIME NULL,
    PC_ArriveDateTime DATETIME NULL,
    PC_PLAN_CarType NVARCHAR(30) NULL,
    PC_CARTYPE NVARCHAR(30) NULL,
    PC_Pay_CarType NVARCHAR(30) NULL,
    PC_CAR_SYS_CODE VARCHAR(10) NULL,
    PC_CAR_NO NVARCHAR(20) NULL,
    PC_ContNo VARCHAR(30) NULL,
    PC_SJ_NAME NVARCHAR(30) NULL,
    PC_SJ_PHONE NVARCHAR(30) NULL,
    PC_VENCODE VARCHAR(20) NULL,
    PC_VENNAME NVARCHAR(100) NULL,
    PC_QuoteCode VARCHAR(30) NULL,
    PC_PriceType NVARCHAR(20) NULL,
    PC_AMT DECIMAL(18,2) NULL,
    PC_AMT_CCY VARCHAR(10) NULL,
    PC_AMT_RATE DECIMAL(18,6) NULL,
    PC_AMT_RMB DECIMAL(18,2) NULL,
    PC_Addi_Amt DECIMAL(18,2) NULL,
    PC_Addi_Reason NVARCHAR(200) NULL,
    PC_Unusual_Amt DECIMAL(18,2) NULL,
    PC_Unusual_Reason NVARCHAR(200) NULL,
    PC_Oth_Amt DECIMAL(18,2) NULL,
    PC_Oth_Reason NVARCHAR(200) NULL,
    PC_TOTAL_AMT_RMB DECIMAL(18,2) NULL,
    PC_DriverLoan VARCHAR(10) NULL,
    PC_DriverLoan_Amt DECIMAL(18,2) NULL,
    PC_DriverLoan_Reason NVARCHAR(200) NULL,
    PC_OilCardFee DECIMAL(18,2) NULL,
    PC_TruckOperator NVARCHAR(30) NULL,
    PC_OperatDate DATETIME NULL,
    PC_OperatTeam NVARCHAR(30) NULL,
    PC_OPT_CODE VARCHAR(20) NULL,
    PC_RMK NVARCHAR(500) NULL,
    AP_SIGN_STATUS VARCHAR(1) NULL,
    AP_SIGN_NAME NVARCHAR(30) NULL,
    AP_SIGN_DATE DATETIME NULL,
    AP_STATUS VARCHAR(1) NULL,
    AP_NO VARCHAR(20) NULL,
    AP_PERIOD VARCHAR(10) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL,
    Modifier NVARCHAR(30) NULL,
    ModifyDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_TransTruckDet (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PC_NO VARCHAR(30) NOT NULL,
    TC_NO VARCHAR(30) NULL,
    PC_WB_NO VARCHAR(30) NULL,
    PC_IN_STOCK NVARCHAR(50) NULL,
    PC_ShipperName NVARCHAR(100) NULL,
    PC_ConsigneeName NVARCHAR(100) NULL,
    PC_BeginCity_Name NVARCHAR(50) NULL,
    PC_DestCity_Name NVARCHAR(50) NULL,
    PC_InvoiceNumber NVARCHAR(200) NULL,
    PC_GoodsName NVARCHAR(200) NULL,
    PC_PCS INT NULL,
    PC_PLT INT NULL,
    PC_CTN INT NULL,
    PC_QTY DECIMAL(18,3) NULL,
    PC_QTY_UNIT NVARCHAR(10) NULL,
    PC_VOL DECIMAL(18,3) NULL,
    PC_VOL_WT DECIMAL(18,3) NULL,
    PC_WT DECIMAL(18,3) NULL,
    PC_NT DECIMAL(18,3) NULL,
    PC_CHG_WT DECIMAL(18,3) NULL,
    PC_Value DECIMAL(18,2) NULL,
    PC_CCY_Code VARCHAR(10) NULL,
    BK_STATUS VARCHAR(1) NULL
)
GO
CREATE TABLE dbo.TB_TransTruck_Cost (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PC_NO VARCHAR(30) NOT NULL,
    COST_CODE VARCHAR(20) NULL,
    COST_Name NVARCHAR(20) NULL,
    COST_Type VARCHAR(2) NULL,
    COST_AMT DECIMAL(18,2) NULL,
    COST_CCY VARCHAR(10) NULL,
    COST_Rate DECIMAL(18,6) NULL,
    COST_AMT_RMB DECIMAL(18,2) NULL,
    COST_RMK NVARCHAR(200) NULL,
    COST_OPT_CODE VARCHAR(20) NULL,
    BK_STATUS VARCHAR(1) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL,
    Modifier NVARCHAR(30) NULL,
    ModifyDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_TruckForPlt (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PC_NO VARCHAR(30) NOT NULL,
    BK_CARGO_ID VARCHAR(50) NULL,
    BK_WB_NO VARCHAR(30) NULL,
    BK_OUTSTOCK_CODE NVARCHAR(50) NULL,
    BK_INSTOCK_CODE NVARCHAR(50) NULL,
    BK_PACKFLAG VARCHAR(1) NULL,
    BK_New_CARGO_ID VARCHAR(50) NULL,
    BK_ACTION VARCHAR(1) NULL
)
GO

-- truck bookings (订车)
CREATE TABLE dbo.TB_CustPlan_TruckInfo (
    TC_NO VARCHAR(30) NOT NULL PRIMARY KEY,
    TC_Date DATETIME NULL,
    TC_Long_Short VARCHAR(10) NULL,
    TC_OPT_TYPE VARCHAR(10) NULL,
    TC_TRUCK_TYPE NVARCHAR(50) NULL,
    TC_TYPE NVARCHAR(50) NULL,
    TC_HIGH_TYPE NVARCHAR(50) NULL,
    TC_STATUS VARCHAR(1) NULL,
    TC_BussinType NVARCHAR(20) NULL,
    TC_Next_NO VARCHAR(30) NULL,
    TC_BeginName NVARCHAR(50) NULL,
    TC_TransName NVARCHAR(50) NULL,
    TC_EndName NVARCHAR(50) NULL,
    TC_IN_STOCK NVARCHAR(50) NULL,
    TC_OUT_STOCK NVARCHAR(50) NULL,
    TC_Trans_STOCK NVARCHAR(50) NULL,
    TC_INOUT_CARGO_NO VARCHAR(50) NULL,
    TC_RETURN_AddGood VARCHAR(10) NULL,
    TC_PickDeli_CarNoFlag VARCHAR(10) NULL,
    TC_OneTruckFlag VARCHAR(10) NULL,
    TC_PickCont_Flag VARCHAR(10) NULL,
    TC_PickContDesc NVARCHAR(500) NULL,
    TC_OPT_Info NVARCHAR(500) NULL,
    TC_PickAddrInfo NVARCHAR(500) NULL,
    TC_Pick_Person NVARCHAR(50) NULL,
    TC_Pick_Tel NVARCHAR(50) NULL,
    TC_DeliAddrInfo NVARCHAR(500) NULL,
    TC_Deli_Person NVARCHAR(50) NULL,
    TC_Deli_Tel NVARCHAR(50) NULL,
    TC_Plan_StartDateTime DATETIME NULL,
    TC_Plan_ArriveDateTime DATETIME NULL,
    TC_PLAN_CARTYPE NVARCHAR(30) NULL,
    TC_OPT_CODE VARCHAR(20) NULL,
    TC_PC_NO VARCHAR(30) NULL,
    TC_PC_CAR_NO NVARCHAR(20) NULL,
    TC_PC_CAR_TYPE NVARCHAR(30) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL,
    Modifier NVARCHAR(30) NULL,
    ModifyDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_CustPlan_TruckDetail (
    TC_NO VARCHAR(30) NOT NULL,
    TC_WB_NO VARCHAR(30) NOT NULL,
    TC_WB_BusinessType NVARCHAR(20) NULL,
    TC_WB_OptSel NVARCHAR(50) NULL,
    TC_WB_BeginDate DATETIME NULL,
    TC_WB_EndDate DATETIME NULL,
    TC_ShipperName NVARCHAR(100) NULL,
    TC_ConsigneeName NVARCHAR(100) NULL,
    TC_BeginCity_Name NVARCHAR(50) NULL,
    TC_DestCity_Name NVARCHAR(50) NULL,
    TC_InvoiceNumber NVARCHAR(200) NULL,
    TC_GoodsName NVARCHAR(200) NULL,
    TC_WB_KRNO VARCHAR(50) NULL,
    TC_IN_STOCK NVARCHAR(50) NULL,
    TC_OUT_STOCK NVARCHAR(50) NULL,
    TC_PCS INT NULL,
    TC_PLT INT NULL,
    TC_CTN INT NULL,
    TC_QTY DECIMAL(18,3) NULL,
    TC_QTY_UNIT NVARCHAR(10) NULL,
    TC_VOL DECIMAL(18,3) NULL,
    TC_VOL_WT DECIMAL(18,3) NULL,
    TC_WT DECIMAL(18,3) NULL,
    TC_NT DECIMAL(18,3) NULL,
    TC_CHG_WT DECIMAL(18,3) NULL,
    TC_Value DECIMAL(18,2) NULL,
    TC_CCY_Code VARCHAR(10) NULL,
    TC_Bal_PCS INT NULL,
    TC_Bal_PLT INT NULL,
    TC_Bal_CTN INT NULL,
    TC_Bal_QTY DECIMAL(18,3) NULL,
    TC_Bal_VOL DECIMAL(18,3) NULL,
    TC_Bal_VOL_WT DECIMAL(18,3) NULL,
    TC_Bal_WT DECIMAL(18,3) NULL,
    TC_Bal_NT DECIMAL(18,3) NULL,
    TC_Bal_CHG_WT DECIMAL(18,3) NULL,
    TC_Bal_Value DECIMAL(18,2) NULL,
    PC_STATUS VARCHAR(1) NULL,
    TC_CD_NO VARCHAR(30) NULL,
    TC_BK_NO VARCHAR(30) NULL,
    TC_BK_Status VARCHAR(10) NULL,
    TC_Cust_Rmk NVARCHAR(500) NULL,
    TC_Old_WB_NO VARCHAR(30) NULL,
    PRIMARY KEY (TC_NO, TC_WB_NO)
)
GO
CREATE TABLE dbo.TB_TruckDeliForPlt (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TC_NO VARCHAR(30) NOT NULL,
    BK_WB_NO VARCHAR(30) NULL,
    BK_CARGO_ID VARCHAR(50) NULL,
    BK_INSTOCK_CODE NVARCHAR(50) NULL,
    BK_PACKFLAG VARCHAR(1) NULL,
    BK_New_CARGO_ID VARCHAR(50) NULL,
    BK_ACTION VARCHAR(1) NULL
)
GO

-- waybills and labels (运单)
CREATE TABLE dbo.TB_CustBookingInfo (
    BK_WB_NO VARCHAR(30) NOT NULL PRIMARY KEY,
    BK_BillCustCode VARCHAR(20) NULL,
    BK_BeginCity_Name NVARCHAR(50) NULL,
    BK_EndCity_Name NVARCHAR(50) NULL,
    BK_INSTOCK_CODE NVARCHAR(50) NULL,
    BK_Pick_Flag VARCHAR(1) NULL,
    BK_Deli_Flag VARCHAR(1) NULL,
    BK_ToT_CHG_WT DECIMAL(18,3) NULL,
    BK_RPT_TOTAL_VOL DECIMAL(18,3) NULL,
    BK_RPT_TOTAL_VOL_WT DECIMAL(18,3) NULL,
    BK_RPT_SPECList NVARCHAR(MAX) NULL
)
GO
CREATE TABLE dbo.TB_LabelList (
    BK_CARGO_ID VARCHAR(50) NOT NULL PRIMARY KEY,
    BK_WB_NO VARCHAR(30) NULL,
    BK_Label_Status VARCHAR(1) NULL
)
GO
CREATE TABLE dbo.TB_CustBookingDetail (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_WB_NO VARCHAR(30) NOT NULL,
    BK_LINENO INT NOT NULL,
    BK_OLD_NO VARCHAR(50) NULL,
    BK_ITM_NO VARCHAR(50) NULL,
    BK_ITM_NAME NVARCHAR(200) NULL,
    BK_PO_NO VARCHAR(50) NULL,
    BK_INV_NO VARCHAR(50) NULL,
    BK_ITM_QTY DECIMAL(18,3) NULL,
    BK_ITM_QTY_UNIT NVARCHAR(10) NULL,
    BK_ITM_PRICE DECIMAL(18,4) NULL,
    BK_ITM_AMT DECIMAL(18,2) NULL,
    BK_ITM_CcyCode VARCHAR(10) NULL,
    BK_ITM_PLT INT NULL,
    BK_ITM_CTN INT NULL,
    BK_ITM_WT DECIMAL(18,3) NULL,
    BK_ITM_NT DECIMAL(18,3) NULL,
    BK_ITM_VOL DECIMAL(18,3) NULL,
    BK_RPT_WT DECIMAL(18,3) NULL,
    BK_RPT_VOL DECIMAL(18,3) NULL,
    BK_RPT_CTN INT NULL,
    BK_RPT_PCS INT NULL,
    BK_RPT_PLT INT NULL
)
GO
CREATE TABLE dbo.TB_CustBookingPacking (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_WB_NO VARCHAR(30) NOT NULL,
    BK_Line INT NOT NULL,
    BK_PK_TYPE NVARCHAR(20) NULL,
    BK_PLT_NO VARCHAR(50) NULL,
    BK_PK_LH DECIMAL(18,3) NULL,
    BK_PK_WH DECIMAL(18,3) NULL,
    BK_PK_HH DECIMAL(18,3) NULL,
    BK_PK_QTY INT NULL,
    BK_PK_VOL DECIMAL(18,3) NULL
)
GO
CREATE TABLE dbo.TB_CustBookingSignStatus (
    BK_WB_NO VARCHAR(30) NOT NULL PRIMARY KEY,
    AR_OPT_STATUS VARCHAR(1) NULL,
    AR_OPT_NAME NVARCHAR(30) NULL,
    AR_OPT_DATE DATETIME NULL,
    System_LockStatus VARCHAR(1) NULL,
    System_LockDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_InStockLabelList (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_WB_NO VARCHAR(30) NOT NULL,
    BK_CARGO_ID VARCHAR(50) NULL,
    BK_IN_SCAN VARCHAR(1) NULL,
    BK_SCAN_INTIME DATETIME NULL
)
GO

-- supplier invitations and quotes (邀請供應商)
CREATE TABLE dbo.TB_InvitTruckInfo (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PC_NO VARCHAR(30) NULL,
    PC_STATUS VARCHAR(2) NULL,
    PC_ConfirmedID INT NULL
)
GO
CREATE TABLE dbo.TB_InvitTruck_Quote (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    InvitID INT NULL,
    Qstatus VARCHAR(1) NULL
)
GO

-- vehicles and carriers
CREATE TABLE dbo.T_TransVehicle_Info (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Landmass_Mark NVARCHAR(20) NULL,
    HongKong_Mark NVARCHAR(20) NULL,
    GpsCarNO NVARCHAR(20) NULL,
    Company_Code VARCHAR(20) NULL,
    Company_Name NVARCHAR(100) NULL,
    Vehicle_Type NVARCHAR(30) NULL,
    Vehicle_Kind NVARCHAR(20) NULL,
    vehicle_LineOrShort NVARCHAR(10) NULL,
    Vehicle_Manage_Type NVARCHAR(20) NULL,
    Driver_Name NVARCHAR(30) NULL,
    Driver_Phone VARCHAR(30) NULL,
    Veh_Owner_Name NVARCHAR(50) NULL,
    TiChengFee DECIMAL(18,2) NULL,
    SystemState VARCHAR(1) NULL
)
GO
CREATE TABLE dbo.T_TransCompany_Info (
    Company_Code VARCHAR(20) NOT NULL PRIMARY KEY,
    Company_Name NVARCHAR(100) NULL,
    company_kind NVARCHAR(10) NULL
)
GO

-- payables and bills (对账单)
CREATE TABLE dbo.T_AttemBlanceBill (
    Bill_Code VARCHAR(20) NOT NULL PRIMARY KEY,
    Bill_Year VARCHAR(4) NULL,
    Bill_Month VARCHAR(2) NULL,
    Bill_Type NVARCHAR(20) NULL,
    Bill_BalanceCust NVARCHAR(100) NULL,
    Bill_BalanceCustCode VARCHAR(20) NULL,
    FirstCarNumber NVARCHAR(20) NULL,
    SecondCarNumber NVARCHAR(20) NULL,
    TranOwner NVARCHAR(50) NULL,
    OtherDeductedFee DECIMAL(18,2) NULL,
    RecMoneyRemark NVARCHAR(200) NULL,
    WayB_Audit VARCHAR(1) NULL,
    WayB_AuditingMan NVARCHAR(30) NULL,
    WayB_AuditingDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_TruckManageFee (
    COST_CODE VARCHAR(20) NOT NULL,
    COST_YYMM VARCHAR(7) NOT NULL,
    Car_Name NVARCHAR(20) NOT NULL,
    COST_Name NVARCHAR(20) NULL,
    COST_AMT DECIMAL(18,2) NULL,
    COST_CCY VARCHAR(10) NULL,
    Bill_Code VARCHAR(20) NULL,
    PRIMARY KEY (COST_CODE, COST_YYMM, Car_Name)
)
GO
CREATE TABLE dbo.T_Balance_PayableInfoOfTrans (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BillNo VARCHAR(20) NOT NULL,
    PayDate DATETIME NULL,
    CurrencyType VARCHAR(10) NOT NULL,
    PayMoney DECIMAL(18,2) NULL,
    PayedMoney DECIMAL(18,2) NULL,
    RequestMoney DECIMAL(18,2) NULL
)
GO
CREATE TABLE dbo.T_OperateCost_DP (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PC_NO VARCHAR(30) NULL,
    COST_CODE VARCHAR(20) NULL,
    COST_Name NVARCHAR(20) NULL,
    COST_AMT DECIMAL(18,2) NULL,
    COST_CCY VARCHAR(10) NULL,
    COST_RMK NVARCHAR(200) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_LoansAudit (
    PC_NO VARCHAR(30) NOT NULL PRIMARY KEY,
    Auditor NVARCHAR(30) NULL,
    AuditDate DATETIME NULL
)
GO

-- sales prices (询价)
CREATE TABLE dbo.TB_SalesPriceRecItem (
    RP_RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RP_NO VARCHAR(30) NULL,
    RP_Rec_Code VARCHAR(10) NULL
)
GO
CREATE TABLE dbo.TB_SalesPriceRoute (
    RP_RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RP_NO VARCHAR(30) NULL
)
GO
CREATE TABLE dbo.TB_SalesPriceForCarInfo (
    RP_RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RP_NO VARCHAR(30) NULL
)
GO
CREATE TABLE dbo.TB_SalesPriceRouteTime (
    RP_RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RP_NO VARCHAR(30) NULL
)
GO

-- numbering (单号)
CREATE TABLE dbo.TB_SysInNum (
    NUM_TYPE VARCHAR(30) NOT NULL PRIMARY KEY,
    NUM_DESC NVARCHAR(50) NULL,
    NUM_START VARCHAR(10) NULL,
    NUM_DATE VARCHAR(10) NULL,
    NUM_MD_DATE DATETIME NULL
)
GO

-- master data
CREATE TABLE dbo.TB_BaseAddressInfo (
    Addr_Code VARCHAR(10) NOT NULL PRIMARY KEY,
    Addr_Name NVARCHAR(50) NULL,
    Addr_CodeName NVARCHAR(60) NULL,
    AdminCode VARCHAR(10) NULL,
    STK_Code VARCHAR(10) NULL,
    BussinArea NVARCHAR(20) NULL,
    City_CodeName NVARCHAR(60) NULL
)
GO
CREATE TABLE dbo.TB_BaseWareHouseInfo (
    STK_CODE VARCHAR(10) NOT NULL PRIMARY KEY,
    STK_DESC NVARCHAR(50) NULL
)
GO
CREATE TABLE dbo.TB_BaseCostItemInfo (
    CostCode VARCHAR(20) NOT NULL PRIMARY KEY,
    CostName NVARCHAR(20) NULL,
    CostTypeName NVARCHAR(50) NULL,
    CostType VARCHAR(10) NULL,
    CostActType VARCHAR(10) NULL,
    CostCcyCode VARCHAR(10) NULL,
    CostClass VARCHAR(10) NULL,
    BK_STATUS VARCHAR(1) NULL
)
GO
CREATE TABLE dbo.T_baseAttem_Area (
    Area_Code VARCHAR(10) NOT NULL PRIMARY KEY,
    Area_Name NVARCHAR(50) NULL,
    Area_ParentCode VARCHAR(10) NULL,
    Area_Level VARCHAR(1) NULL
)
GO
CREATE TABLE dbo.T_baseBalanceExchange_Rate (
    Rate_Date VARCHAR(7) NOT NULL,
    Balance_Currency NVARCHAR(10) NOT NULL,
    Contract_Currency NVARCHAR(10) NOT NULL,
    Exchange_Rate DECIMAL(18,6) NULL,
    PRIMARY KEY (Rate_Date, Balance_Currency, Contract_Currency)
)
GO
CREATE TABLE dbo.T_custExisting (
    Cust_Code VARCHAR(20) NOT NULL PRIMARY KEY,
    Cust_Name NVARCHAR(100) NULL
)
GO

-- own fleet and GPS
CREATE TABLE dbo.TB_transVehicleOil (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Landmass_Mark NVARCHAR(20) NULL,
    AddOil_Date DATETIME NULL,
    Oil_Num DECIMAL(18,3) NULL,
    Oil_Money DECIMAL(18,2) NULL,
    Oil_CurrencyType VARCHAR(10) NULL,
    Oil_Rmk NVARCHAR(200) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_transVehicleRepair (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Landmass_Mark NVARCHAR(20) NULL,
    Repair_Date DATETIME NULL,
    Repair_Item NVARCHAR(200) NULL,
    Repair_Money DECIMAL(18,2) NULL,
    Repair_CurrencyType VARCHAR(10) NULL,
    Repair_Rmk NVARCHAR(200) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_TransVehicleInsurance (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Landmass_Mark NVARCHAR(20) NULL,
    Vehicle_Part NVARCHAR(20) NULL,
    Insurance_Type NVARCHAR(30) NULL,
    InsuranceStartDate DATETIME NULL,
    InsuranceEndDate DATETIME NULL,
    Insurance_Money DECIMAL(18,2) NULL,
    Insurance_Rmk NVARCHAR(200) NULL,
    Audit_Status VARCHAR(1) NULL,
    Auditor NVARCHAR(30) NULL,
    AuditDate DATETIME NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_OilInfo (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Car_No NVARCHAR(20) NULL,
    Oil_QTY DECIMAL(18,3) NULL,
    Oil_AMT DECIMAL(18,2) NULL,
    Oil_Date DATETIME NULL
)
GO
CREATE TABLE dbo.T_VehicleGPSRecorder (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Vehicle NVARCHAR(20) NULL,
    GPSTime DATETIME NULL,
    Speed INT NULL,
    Lat DECIMAL(18,6) NULL,
    Lon DECIMAL(18,6) NULL,
    PlaceName NVARCHAR(200) NULL,
    RoadName NVARCHAR(200) NULL,
    VisitTms INT NULL,
    VisitDateTime DATETIME NULL
)
GO
CREATE TABLE dbo.TB_GpsRecorderForQunZhi (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    VehicleNo NVARCHAR(20) NULL,
    BeginDate DATETIME NULL,
    EndDate DATETIME NULL,
    Rstate VARCHAR(1) NULL,
    Modifier NVARCHAR(30) NULL,
    ModifyDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_GpsRecorderQunZhiBindings (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ParentID INT NOT NULL,
    VehicleNo NVARCHAR(20) NULL
)
GO

-- attachments
CREATE TABLE dbo.TB_AttachFileInfo (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    F_Class NVARCHAR(20) NULL,
    F_Key NVARCHAR(50) NULL,
    F_Key2 NVARCHAR(50) NULL,
    F_Name NVARCHAR(200) NULL,
    F_Type NVARCHAR(20) NULL,
    F_Path NVARCHAR(500) NULL,
    F_FileList NVARCHAR(MAX) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_CustOrderMessage (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_No NVARCHAR(50) NULL,
    BK_InOut_Type NVARCHAR(50) NULL,
    BK_Act_Type VARCHAR(10) NULL,
    BK_FileList NVARCHAR(500) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO

-- receivables (应收)
CREATE TABLE dbo.TB_AR_Info (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_WB_NO VARCHAR(30) NOT NULL,
    BK_CHG_WB_NO VARCHAR(30) NULL,
    BK_CHG_WB_NO_S INT NULL
)
GO
CREATE TABLE dbo.TB_BillReceiptForDetailAll (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_NO VARCHAR(30) NOT NULL,
    BK_Rec_Code VARCHAR(20) NULL,
    BK_Rec_Name NVARCHAR(50) NULL,
    BK_CcyCode VARCHAR(10) NULL,
    BK_TaxRate DECIMAL(18,6) NULL,
    BK_Amt DECIMAL(18,2) NULL
)
GO
CREATE TABLE dbo.T_Balance_ReceivableInfo (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BillNo VARCHAR(20) NULL,
    TermOfPayment DATETIME NULL,
    CurrencyType VARCHAR(10) NOT NULL,
    AmountReceivable DECIMAL(18,2) NULL,
    ReceivedMoney DECIMAL(18,2) NULL
)
GO

-- views
CREATE VIEW dbo.V_TB_CustPlan_TruckInfo_AndDtl
AS
SELECT  d.*, m.TC_Date, m.TC_Long_Short, m.TC_OPT_TYPE, m.TC_TRUCK_TYPE, m.TC_TYPE, m.TC_HIGH_TYPE, m.TC_STATUS,
        m.TC_BussinType, m.TC_Next_NO, m.TC_BeginName, m.TC_TransName, m.TC_EndName, m.TC_Trans_STOCK,
        m.TC_INOUT_CARGO_NO, m.TC_RETURN_AddGood, m.TC_PickDeli_CarNoFlag, m.TC_OneTruckFlag, m.TC_PickCont_Flag,
        m.TC_PickContDesc, m.TC_OPT_Info, m.TC_PickAddrInfo, m.TC_Pick_Person, m.TC_Pick_Tel, m.TC_DeliAddrInfo,
        m.TC_Deli_Person, m.TC_Deli_Tel, m.TC_Plan_StartDateTime, m.TC_Plan_ArriveDateTime, m.TC_PLAN_CARTYPE,
        m.TC_OPT_CODE, m.TC_PC_NO, m.TC_PC_CAR_NO, m.TC_PC_CAR_TYPE, m.Recorder, m.RecordDate, m.Modifier, m.ModifyDate
FROM    dbo.TB_CustPlan_TruckInfo m
        INNER JOIN dbo.TB_CustPlan_TruckDetail d ON d.TC_NO = m.TC_NO
GO
CREATE VIEW dbo.V_TransTruckInfo_PayForFee
AS
SELECT  t.*, v.Vehicle_Manage_Type, v.TiChengFee, v.Veh_Owner_Name, t.PC_CAR_NO AS CarFirst, v.HongKong_Mark AS CarSecond
FROM    dbo.TB_TransTruckInfo t
        LEFT JOIN dbo.T_TransVehicle_Info v ON v.Landmass_Mark = t.PC_CAR_NO
GO
CREATE VIEW dbo.V_TransTruckInfo_Visited
AS
SELECT  t.*
FROM    dbo.TB_TransTruckInfo t
WHERE   t.PC_NO IN (SELECT i.PC_NO FROM dbo.TB_InvitTruckInfo i)
GO
CREATE VIEW dbo.V_TransTruckDet_RPT
AS
SELECT  d.*, t.PC_DATE, t.PC_LONG_SHORT, t.PC_OPT_TYPE, t.PC_TYPE, t.PC_STATUS, t.PC_BussinType, t.PC_BeginName,
        t.PC_TransName, t.PC_EndName, t.PC_OUT_STOCK, t.PC_Plan_StartDateTime, t.PC_StartDateTime, t.PC_ArriveDateTime,
        t.PC_CARTYPE, t.PC_CAR_NO, t.PC_SJ_NAME, t.PC_VENCODE, t.PC_VENNAME, t.PC_AMT, t.PC_AMT_CCY, t.PC_TOTAL_AMT_RMB,
        t.PC_OPT_CODE, t.Recorder, t.RecordDate
FROM    dbo.TB_TransTruckDet d
        INNER JOIN dbo.TB_TransTruckInfo t ON t.PC_NO = d.PC_NO
GO
CREATE VIEW dbo.V_AttemBlanceBill
AS
SELECT  b.*
FROM    dbo.T_AttemBlanceBill b
GO
CREATE VIEW dbo.V_TB_AR_Info_B0809
AS
SELECT  a.BK_CHG_WB_NO, a.BK_CHG_WB_NO_S, b.*
FROM    dbo.TB_AR_Info a
        INNER JOIN dbo.TB_CustBookingInfo b ON b.BK_WB_NO = a.BK_WB_NO
GO
CREATE VIEW dbo.V_ReceivableByInfoFollow
AS
SELECT  r.TermOfPayment, r.AmountReceivable, r.ReceivedMoney, r.CurrencyType, ISNULL(er.Exchange_Rate, 1) AS rate
FROM    dbo.T_Balance_ReceivableInfo r
        LEFT JOIN dbo.T_baseBalanceExchange_Rate er ON er.Rate_Date = CONVERT(VARCHAR(7), r.TermOfPayment, 120)
            AND er.Balance_Currency = N'人民币'
            AND er.Contract_Currency = (CASE r.CurrencyType WHEN 'RMB' THEN N'人民币' WHEN 'HKD' THEN N'港币' WHEN 'USD' THEN N'美元' ELSE r.CurrencyType END)
GO
CREATE VIEW dbo.V_PayforByInfoFollow
AS
SELECT  p.PayDate AS payDate,
        CASE p.CurrencyType WHEN 'RMB' THEN ISNULL(p.PayMoney, 0) ELSE 0 END AS payRMB,
        CASE p.CurrencyType WHEN 'RMB' THEN ISNULL(p.PayedMoney, 0) ELSE 0 END AS payedRMB,
        CASE p.CurrencyType WHEN 'HKD' THEN ISNULL(p.PayMoney, 0) ELSE 0 END AS payHKD,
        CASE p.CurrencyType WHEN 'HKD' THEN ISNULL(p.PayedMoney, 0) ELSE 0 END AS payedHKD,
        CASE p.CurrencyType WHEN 'USD' THEN ISNULL(p.PayMoney, 0) ELSE 0 END AS payUSD,
        CASE p.CurrencyType WHEN 'USD' THEN ISNULL(p.PayedMoney, 0) ELSE 0 END AS payedUSD,
        ISNULL(h.Exchange_Rate, 1) AS rateHKD,
        ISNULL(u.Exchange_Rate, 1) AS rateUSD
FROM    dbo.T_Balance_PayableInfoOfTrans p
        LEFT JOIN dbo.T_baseBalanceExchange_Rate h ON h.Rate_Date = CONVERT(VARCHAR(7), p.PayDate, 120)
            AND h.Balance_Currency = N'人民币' AND h.Contract_Currency = N'港币'
        LEFT JOIN dbo.T_baseBalanceExchange_Rate u ON u.Rate_Date = CONVERT(VARCHAR(7), p.PayDate, 120)
            AND u.Balance_Currency = N'人民币' AND u.Contract_Currency = N'美元'
WHERE   p.PayDate IS NOT NULL
GO

-- procedures: cost items, numbers, lookups
CREATE PROCEDURE dbo.P_TB_BaseCostItemInfo_ADD
    @CostCode VARCHAR(20), @CostName NVARCHAR(20), @CostTypeName NVARCHAR(50), @CostType VARCHAR(10),
    @CostActType VARCHAR(10), @CostCcyCode VARCHAR(10), @CostClass VARCHAR(10)
AS
INSERT INTO dbo.TB_BaseCostItemInfo (CostCode, CostName, CostTypeName, CostType, CostActType, CostCcyCode, CostClass)
VALUES (@CostCode, @CostName, @CostTypeName, @CostType, @CostActType, @CostCcyCode, @CostClass)
GO
CREATE PROCEDURE dbo.P_TB_BaseCostItemInfo_Update
    @CostCode VARCHAR(20), @CostName NVARCHAR(20), @CostTypeName NVARCHAR(50), @CostType VARCHAR(10),
    @CostActType VARCHAR(10), @CostCcyCode VARCHAR(10), @CostClass VARCHAR(10)
AS
UPDATE dbo.TB_BaseCostItemInfo SET CostName = @CostName, CostTypeName = @CostTypeName, CostType = @CostType,
    CostActType = @CostActType, CostCcyCode = @CostCcyCode, CostClass = @CostClass
WHERE CostCode = @CostCode
GO
CREATE PROCEDURE dbo.P_TB_BaseCostItemInfo_Delete
    @CostCode VARCHAR(20)
AS
DELETE FROM dbo.TB_BaseCostItemInfo WHERE CostCode = @CostCode
GO
-- the city (parent area) of a district: as a result set, and in @rst / @rstcode
CREATE PROCEDURE dbo.P_baseAttem_Area_SlectCityNameandCode
    @Area_Name NVARCHAR(50),
    @rst NVARCHAR(100) = NULL OUTPUT,
    @rstcode VARCHAR(100) = NULL OUTPUT
AS
BEGIN
    SELECT @rst = c.Area_Name, @rstcode = c.Area_Code
    FROM dbo.T_baseAttem_Area a INNER JOIN dbo.T_baseAttem_Area c ON c.Area_Code = a.Area_ParentCode
    WHERE a.Area_Name = @Area_Name
    SELECT c.Area_Name, c.Area_Code
    FROM dbo.T_baseAttem_Area a INNER JOIN dbo.T_baseAttem_Area c ON c.Area_Code = a.Area_ParentCode
    WHERE a.Area_Name = @Area_Name
END
GO
-- tracking nodes of a waybill in time order: in-scan, then departure and arrival of each dispatch order carrying it
CREATE FUNCTION dbo.GetExpressGoodsTrackInfo (@BusinessCode VARCHAR(30))
RETURNS @track TABLE (TrackNodeDate VARCHAR(19), TrackNode NVARCHAR(200))
AS
BEGIN
    INSERT INTO @track (TrackNodeDate, TrackNode)
    SELECT CONVERT(VARCHAR(19), n.NodeDate, 120), n.Node
    FROM (SELECT MIN(BK_SCAN_INTIME) AS NodeDate, N'已入仓' AS Node
          FROM dbo.TB_InStockLabelList WHERE BK_WB_NO = @BusinessCode
          UNION ALL
          SELECT p.PC_StartDateTime, ISNULL(p.PC_BeginName, '') + N' 已发车 ' + p.PC_NO
          FROM dbo.TB_TransTruckInfo p WHERE p.PC_NO IN (SELECT PC_NO FROM dbo.TB_TransTruckDet WHERE PC_WB_NO = @BusinessCode)
          UNION ALL
          SELECT p.PC_ArriveDateTime, CASE p.PC_OPT_TYPE WHEN 'DS' THEN N'已签收' ELSE ISNULL(p.PC_EndName, '') + N' 已到达 ' + p.PC_NO END
          FROM dbo.TB_TransTruckInfo p WHERE p.PC_NO IN (SELECT PC_NO FROM dbo.TB_TransTruckDet WHERE PC_WB_NO = @BusinessCode)
         ) n
    WHERE n.NodeDate IS NOT NULL
    ORDER BY n.NodeDate
    RETURN
END
GO

-- procedures: standard orders, shared goods procedures
-- a PC detail line from a booking line: the quantities still open (TC_Bal_* when partly dispatched, else TC_*)
CREATE PROCEDURE dbo.P_Goods_AddPcDtlFrmTc
    @PC_NO VARCHAR(30), @TC_NO VARCHAR(30), @BK_WB_NO VARCHAR(30), @PC_IN_STOCK NVARCHAR(50)
AS
INSERT INTO dbo.TB_TransTruckDet (PC_NO, TC_NO, PC_WB_NO, PC_IN_STOCK, PC_ShipperName, PC_ConsigneeName, PC_BeginCity_Name,
        PC_DestCity_Name, PC_InvoiceNumber, PC_GoodsName, PC_PCS, PC_PLT, PC_CTN, PC_QTY, PC_QTY_UNIT, PC_VOL, PC_VOL_WT,
        PC_WT, PC_NT, PC_CHG_WT, PC_Value, PC_CCY_Code)
SELECT  @PC_NO, @TC_NO, @BK_WB_NO, @PC_IN_STOCK, d.TC_ShipperName, d.TC_ConsigneeName, d.TC_BeginCity_Name,
        d.TC_DestCity_Name, d.TC_InvoiceNumber, d.TC_GoodsName,
        CASE d.PC_STATUS WHEN 'P' THEN d.TC_Bal_PCS ELSE d.TC_PCS END,
        CASE d.PC_STATUS WHEN 'P' THEN d.TC_Bal_PLT ELSE d.TC_PLT END,
        CASE d.PC_STATUS WHEN 'P' THEN d.TC_Bal_CTN ELSE d.TC_CTN END,
        CASE d.PC_STATUS WHEN 'P' THEN d.TC_Bal_QTY ELSE d.TC_QTY END, d.TC_QTY_UNIT,
        CASE d.PC_STATUS WHEN 'P' THEN d.TC_Bal_VOL ELSE ISNULL(b.BK_RPT_TOTAL_VOL, d.TC_VOL) END,
        CASE d.PC_STATUS WHEN 'P' THEN d.TC_Bal_VOL_WT ELSE ISNULL(b.BK_RPT_TOTAL_VOL_WT, d.TC_VOL_WT) END,
        CASE d.PC_STATUS WHEN 'P' THEN d.TC_Bal_WT ELSE d.TC_WT END,
        CASE d.PC_STATUS WHEN 'P' THEN d.TC_Bal_NT ELSE d.TC_NT END,
        CASE d.PC_STATUS WHEN 'P' THEN d.TC_Bal_CHG_WT ELSE d.TC_CHG_WT END,
        CASE d.PC_STATUS WHEN 'P' THEN d.TC_Bal_Value ELSE d.TC_Value END, d.TC_CCY_Code
FROM    dbo.TB_CustPlan_TruckDetail d
        LEFT JOIN dbo.TB_CustBookingInfo b ON b.BK_WB_NO = d.TC_WB_NO
WHERE   d.TC_NO = @TC_NO AND d.TC_WB_NO = @BK_WB_NO
GO
-- a PC detail line for a waybill: from its booking line when one is named, else from the waybill
CREATE PROCEDURE dbo.P_Goods_AddPcDtlFrmWb
    @PC_NO VARCHAR(30), @TC_NO VARCHAR(30), @BK_WB_NO VARCHAR(30), @PC_IN_STOCK NVARCHAR(50) = NULL
AS
IF ISNULL(@PC_IN_STOCK, '') = ''
    SELECT @PC_IN_STOCK = BK_INSTOCK_CODE FROM dbo.TB_CustBookingInfo WHERE BK_WB_NO = @BK_WB_NO
IF ISNULL(@TC_NO, '') <> '' AND EXISTS (SELECT 1 FROM dbo.TB_CustPlan_TruckDetail WHERE TC_NO = @TC_NO AND TC_WB_NO = @BK_WB_NO)
BEGIN
    EXEC dbo.P_Goods_AddPcDtlFrmTc @PC_NO = @PC_NO, @TC_NO = @TC_NO, @BK_WB_NO = @BK_WB_NO, @PC_IN_STOCK = @PC_IN_STOCK
    RETURN
END
INSERT INTO dbo.TB_TransTruckDet (PC_NO, TC_NO, PC_WB_NO, PC_IN_STOCK, PC_BeginCity_Name, PC_DestCity_Name, PC_VOL,
        PC_VOL_WT, PC_CHG_WT)
SELECT  @PC_NO, ISNULL(@TC_NO, ''), BK_WB_NO, @PC_IN_STOCK, BK_BeginCity_Name, BK_EndCity_Name, BK_RPT_TOTAL_VOL,
        BK_RPT_TOTAL_VOL_WT, BK_ToT_CHG_WT
FROM    dbo.TB_CustBookingInfo
WHERE   BK_WB_NO = @BK_WB_NO
GO
-- a PC detail line taking part of a booking line (the quantities given)
CREATE PROCEDURE dbo.P_Goods_AddPcDtlFrmTcDtl
    @PC_NO VARCHAR(30), @TC_NO VARCHAR(30), @BK_WB_NO VARCHAR(30), @PC_IN_STOCK NVARCHAR(50),
    @TC_PLT INT, @TC_CTN INT, @TC_VOL DECIMAL(18,3), @TC_PCS INT, @TC_WT DECIMAL(18,3), @TC_VOL_WT DECIMAL(18,3)
AS
INSERT INTO dbo.TB_TransTruckDet (PC_NO, TC_NO, PC_WB_NO, PC_IN_STOCK, PC_ShipperName, PC_ConsigneeName, PC_BeginCity_Name,
        PC_DestCity_Name, PC_InvoiceNumber, PC_GoodsName, PC_PCS, PC_PLT, PC_CTN, PC_QTY_UNIT, PC_VOL, PC_VOL_WT, PC_WT,
        PC_CCY_Code)
SELECT  @PC_NO, @TC_NO, @BK_WB_NO, @PC_IN_STOCK, TC_ShipperName, TC_ConsigneeName, TC_BeginCity_Name, TC_DestCity_Name,
        TC_InvoiceNumber, TC_GoodsName, @TC_PCS, @TC_PLT, @TC_CTN, TC_QTY_UNIT, @TC_VOL, @TC_VOL_WT, @TC_WT, TC_CCY_Code
FROM    dbo.TB_CustPlan_TruckDetail
WHERE   TC_NO = @TC_NO AND TC_WB_NO = @BK_WB_NO
GO
-- the goods still to dispatch (TC_Bal_*) of the booking lines this PC holds; the callers set their PC_STATUS
CREATE PROCEDURE dbo.P_Goods_FreshPcGoodsFrmPcNo
    @PC_NO VARCHAR(30)
AS
UPDATE  d
SET     TC_Bal_PCS = ISNULL(d.TC_PCS, 0) - ISNULL(p.PCS, 0), TC_Bal_PLT = ISNULL(d.TC_PLT, 0) - ISNULL(p.PLT, 0),
        TC_Bal_CTN = ISNULL(d.TC_CTN, 0) - ISNULL(p.CTN, 0), TC_Bal_QTY = ISNULL(d.TC_QTY, 0) - ISNULL(p.QTY, 0),
        TC_Bal_VOL = ISNULL(d.TC_VOL, 0) - ISNULL(p.VOL, 0), TC_Bal_VOL_WT = ISNULL(d.TC_VOL_WT, 0) - ISNULL(p.VOL_WT, 0),
        TC_Bal_WT = ISNULL(d.TC_WT, 0) - ISNULL(p.WT, 0), TC_Bal_NT = ISNULL(d.TC_NT, 0) - ISNULL(p.NT, 0),
        TC_Bal_CHG_WT = ISNULL(d.TC_CHG_WT, 0) - ISNULL(p.CHG_WT, 0), TC_Bal_Value = ISNULL(d.TC_Value, 0) - ISNULL(p.Value, 0)
FROM    dbo.TB_CustPlan_TruckDetail d
        INNER JOIN (SELECT DISTINCT TC_NO, PC_WB_NO FROM dbo.TB_TransTruckDet WHERE PC_NO = @PC_NO) l
            ON l.TC_NO = d.TC_NO AND l.PC_WB_NO = d.TC_WB_NO
        LEFT JOIN (SELECT TC_NO, PC_WB_NO, SUM(PC_PCS) PCS, SUM(PC_PLT) PLT, SUM(PC_CTN) CTN, SUM(PC_QTY) QTY, SUM(PC_VOL) VOL,
                          SUM(PC_VOL_WT) VOL_WT, SUM(PC_WT) WT, SUM(PC_NT) NT, SUM(PC_CHG_WT) CHG_WT, SUM(PC_Value) Value
                   FROM dbo.TB_TransTruckDet GROUP BY TC_NO, PC_WB_NO) p ON p.TC_NO = d.TC_NO AND p.PC_WB_NO = d.TC_WB_NO
GO
-- one booking line: what is still to dispatch, and PC_STATUS N (on no PC), P (part left) or Y (all dispatched)
CREATE PROCEDURE dbo.P_Goods_FreshTcDtlForSchedule
    @TC_NO VARCHAR(30), @TC_WB_NO VARCHAR(30)
AS
UPDATE  d
SET     TC_Bal_PCS = ISNULL(d.TC_PCS, 0) - ISNULL(p.PCS, 0), TC_Bal_PLT = ISNULL(d.TC_PLT, 0) - ISNULL(p.PLT, 0),
        TC_Bal_CTN = ISNULL(d.TC_CTN, 0) - ISNULL(p.CTN, 0), TC_Bal_QTY = ISNULL(d.TC_QTY, 0) - ISNULL(p.QTY, 0),
        TC_Bal_VOL = ISNULL(d.TC_VOL, 0) - ISNULL(p.VOL, 0), TC_Bal_VOL_WT = ISNULL(d.TC_VOL_WT, 0) - ISNULL(p.VOL_WT, 0),
        TC_Bal_WT = ISNULL(d.TC_WT, 0) - ISNULL(p.WT, 0), TC_Bal_NT = ISNULL(d.TC_NT, 0) - ISNULL(p.NT, 0),
        TC_Bal_CHG_WT = ISNULL(d.TC_CHG_WT, 0) - ISNULL(p.CHG_WT, 0), TC_Bal_Value = ISNULL(d.TC_Value, 0) - ISNULL(p.Value, 0)
FROM    dbo.TB_CustPlan_TruckDetail d
        LEFT JOIN (SELECT TC_NO, PC_WB_NO, SUM(PC_PCS) PCS, SUM(PC_PLT) PLT, SUM(PC_CTN) CTN, SUM(PC_QTY) QTY, SUM(PC_VOL) VOL,
                          SUM(PC_VOL_WT) VOL_WT, SUM(PC_WT) WT, SUM(PC_NT) NT, SUM(PC_CHG_WT) CHG_WT, SUM(PC_Value) Value
                   FROM dbo.TB_TransTruckDet WHERE TC_NO = @TC_NO AND PC_WB_NO = @TC_WB_NO
                   GROUP BY TC_NO, PC_WB_NO) p ON p.TC_NO = d.TC_NO AND p.PC_WB_NO = d.TC_WB_NO
WHERE   d.TC_NO = @TC_NO AND d.TC_WB_NO = @TC_WB_NO
UPDATE  dbo.TB_CustPlan_TruckDetail
SET     PC_STATUS = CASE WHEN NOT EXISTS (SELECT 1 FROM dbo.TB_TransTruckDet WHERE TC_NO = @TC_NO AND PC_WB_NO = @TC_WB_NO) THEN 'N'
                         WHEN TC_Bal_PCS > 0 OR TC_Bal_PLT > 0 OR TC_Bal_CTN > 0 OR TC_Bal_VOL > 0 OR TC_Bal_WT > 0 THEN 'P'
                         ELSE 'Y' END
WHERE   TC_NO = @TC_NO AND TC_WB_NO = @TC_WB_NO
GO
-- the PC's freight and its costs (types below 4, as the payables count them) in RMB at the rate of the trip's month
CREATE PROCEDURE dbo.P_ReCaculatePC_TOTAL_AMT_RMB
    @PC_NO VARCHAR(30)
AS
DECLARE @month VARCHAR(7)
SELECT @month = CONVERT(VARCHAR(7), PC_DATE, 120) FROM dbo.TB_TransTruckInfo WHERE PC_NO = @PC_NO
UPDATE  dbo.TB_TransTruck_Cost
SET     COST_Rate = dbo.getRateMoney_V2(COST_CCY, 'RMB', @month, 1),
        COST_AMT_RMB = dbo.getRateMoney_V2(COST_CCY, 'RMB', @month, ISNULL(COST_AMT, 0))
WHERE   PC_NO = @PC_NO
UPDATE  dbo.TB_TransTruckInfo
SET     PC_AMT_RATE = dbo.getRateMoney_V2(PC_AMT_CCY, 'RMB', @month, 1),
        PC_AMT_RMB = dbo.getRateMoney_V2(PC_AMT_CCY, 'RMB', @month, ISNULL(PC_AMT, 0)),
        PC_TOTAL_AMT_RMB = dbo.getRateMoney_V2(PC_AMT_CCY, 'RMB', @month, ISNULL(PC_AMT, 0))
            + ISNULL((SELECT SUM(COST_AMT_RMB) FROM dbo.TB_TransTruck_Cost WHERE PC_NO = @PC_NO AND COST_Type < '4'), 0)
WHERE   PC_NO = @PC_NO
GO
-- the schema keeps no core-line column and nothing reads one: the call has nothing to set
CREATE PROCEDURE dbo.P_TransTruckInfoSetCoreLine
    @PC_NO VARCHAR(30)
AS
RETURN
GO
-- TC_WB_OptSel is only handed on to callers, and nothing in the code says what this call would record in it: it sets nothing
CREATE PROCEDURE dbo.P_UpdateWbOptSelByPc
    @PC_NO VARCHAR(30)
AS
RETURN
GO
-- take a PC off before it is saved again: its header, lines and labels go, its costs stay; its bookings are released
CREATE PROCEDURE dbo.P_Goods_DeleteSchedule_ForUpdate
    @PC_NO VARCHAR(30)
AS
DECLARE @lines TABLE (TC_NO VARCHAR(30), WB_NO VARCHAR(30))
DECLARE @tc VARCHAR(30), @wb VARCHAR(30)
INSERT INTO @lines (TC_NO, WB_NO) SELECT DISTINCT TC_NO, PC_WB_NO FROM dbo.TB_TransTruckDet
    WHERE PC_NO = @PC_NO AND ISNULL(TC_NO, '') <> '' AND PC_WB_NO IS NOT NULL
DELETE dbo.TB_TransTruckDet WHERE PC_NO = @PC_NO
DELETE dbo.TB_TruckForPlt WHERE PC_NO = @PC_NO
DELETE dbo.TB_TransTruckInfo WHERE PC_NO = @PC_NO
UPDATE dbo.TB_CustPlan_TruckInfo SET TC_PC_NO = '', TC_PC_CAR_NO = '', TC_PC_CAR_TYPE = '', TC_STATUS = 'N' WHERE TC_PC_NO = @PC_NO
WHILE EXISTS (SELECT 1 FROM @lines)
BEGIN
    SELECT TOP 1 @tc = TC_NO, @wb = WB_NO FROM @lines
    EXEC dbo.P_Goods_FreshTcDtlForSchedule @TC_NO = @tc, @TC_WB_NO = @wb
    DELETE @lines WHERE TC_NO = @tc AND WB_NO = @wb
END
GO
-- delete a PC with its costs and release its bookings
CREATE PROCEDURE dbo.P_Goods_DeleteSchedule
    @PC_NO VARCHAR(30)
AS
EXEC dbo.P_Goods_DeleteSchedule_ForUpdate @PC_NO = @PC_NO
DELETE dbo.TB_TransTruck_Cost WHERE PC_NO = @PC_NO
GO

-- procedures: trips, next leg, quote to plan, lines and costs
-- a TC (booking) line for a waybill: its goods from the waybill, stock as given or the waybill's, not yet on a PC
CREATE PROCEDURE dbo.P_Goods_AddDcDtlFrmWb
    @TC_NO VARCHAR(30), @BK_WB_NO VARCHAR(30), @TC_IN_STOCK NVARCHAR(50) = NULL
AS
INSERT INTO dbo.TB_CustPlan_TruckDetail (TC_NO, TC_WB_NO, TC_IN_STOCK, TC_OUT_STOCK, TC_BeginCity_Name, TC_DestCity_Name,
        TC_GoodsName, TC_PCS, TC_PLT, TC_CTN, TC_WT, TC_VOL, TC_VOL_WT, TC_CHG_WT, PC_STATUS)
SELECT  @TC_NO, b.BK_WB_NO, ISNULL(NULLIF(@TC_IN_STOCK, ''), b.BK_INSTOCK_CODE),
        (SELECT TC_OUT_STOCK FROM dbo.TB_CustPlan_TruckInfo WHERE TC_NO = @TC_NO), b.BK_BeginCity_Name, b.BK_EndCity_Name,
        (SELECT MAX(BK_ITM_NAME) FROM dbo.TB_CustBookingDetail WHERE BK_WB_NO = @BK_WB_NO),
        (SELECT SUM(BK_RPT_PCS) FROM dbo.TB_CustBookingDetail WHERE BK_WB_NO = @BK_WB_NO),
        (SELECT SUM(BK_RPT_PLT) FROM dbo.TB_CustBookingDetail WHERE BK_WB_NO = @BK_WB_NO),
        (SELECT SUM(BK_RPT_CTN) FROM dbo.TB_CustBookingDetail WHERE BK_WB_NO = @BK_WB_NO),
        (SELECT SUM(BK_RPT_WT) FROM dbo.TB_CustBookingDetail WHERE BK_WB_NO = @BK_WB_NO),
        b.BK_RPT_TOTAL_VOL, b.BK_RPT_TOTAL_VOL_WT, b.BK_ToT_CHG_WT, 'N'
FROM    dbo.TB_CustBookingInfo b
WHERE   b.BK_WB_NO = @BK_WB_NO
GO
-- every line of a TC: what is still to dispatch, and its PC_STATUS
CREATE PROCEDURE dbo.P_Goods_FreshTcGoodsFrmTcNo
    @TC_NO VARCHAR(30)
AS
DECLARE @lines TABLE (WB_NO VARCHAR(30))
DECLARE @wb VARCHAR(30)
INSERT INTO @lines (WB_NO) SELECT TC_WB_NO FROM dbo.TB_CustPlan_TruckDetail WHERE TC_NO = @TC_NO
WHILE EXISTS (SELECT 1 FROM @lines)
BEGIN
    SELECT TOP 1 @wb = WB_NO FROM @lines
    EXEC dbo.P_Goods_FreshTcDtlForSchedule @TC_NO = @TC_NO, @TC_WB_NO = @wb
    DELETE @lines WHERE WB_NO = @wb
END
GO
-- undo TransTpType (quote to plan): drop the trunk TC it made and the pickup PC with its local TC; the PC's status
-- follows its times and car again
CREATE PROCEDURE dbo.P_PcReTransTc
    @PC_NO VARCHAR(30)
AS
DECLARE @status VARCHAR(2), @pick VARCHAR(30), @next VARCHAR(30)
SELECT @status = PC_STATUS, @pick = ISNULL(PC_Pick_NO, ''), @next = ISNULL(PC_Next_NO, '') FROM dbo.TB_TransTruckInfo WHERE PC_NO = @PC_NO
IF ISNULL(@status, '') <> '6'
BEGIN
    RAISERROR('派车单未转计划，不能撤销。', 16, 1)
    RETURN
END
IF @pick <> ''
BEGIN
    DELETE dbo.TB_CustPlan_TruckDetail WHERE TC_NO IN (SELECT TC_NO FROM dbo.TB_CustPlan_TruckInfo WHERE TC_PC_NO = @pick)
    DELETE dbo.TB_CustPlan_TruckInfo WHERE TC_PC_NO = @pick
    EXEC dbo.P_Goods_DeleteSchedule @PC_NO = @pick
END
DELETE dbo.TB_CustPlan_TruckDetail WHERE TC_NO = @next
DELETE dbo.TB_CustPlan_TruckInfo WHERE TC_NO = @next
UPDATE  dbo.TB_TransTruckInfo
SET     PC_Pick_NO = '', PC_Next_NO = '',
        PC_STATUS = CASE WHEN PC_ArriveDateTime IS NOT NULL THEN '3' WHEN PC_StartDateTime IS NOT NULL THEN '2'
                         WHEN ISNULL(PC_CAR_NO, '') <> '' THEN '1' ELSE '0' END
WHERE   PC_NO = @PC_NO
GO
CREATE PROCEDURE dbo.P_TB_TransTruckDet_ADD
    @PC_NO VARCHAR(30), @TC_NO VARCHAR(30), @PC_WB_NO VARCHAR(30), @PC_ShipperName NVARCHAR(100),
    @PC_ConsigneeName NVARCHAR(100), @PC_BeginCity_Name NVARCHAR(50), @PC_DestCity_Name NVARCHAR(50),
    @PC_InvoiceNumber NVARCHAR(200), @PC_GoodsName NVARCHAR(200), @PC_PCS INT, @PC_PLT INT, @PC_CTN INT,
    @PC_QTY DECIMAL(18,3), @PC_QTY_UNIT NVARCHAR(10), @PC_VOL DECIMAL(18,3), @PC_VOL_WT DECIMAL(18,3), @PC_WT DECIMAL(18,3),
    @PC_NT DECIMAL(18,3), @PC_CHG_WT DECIMAL(18,3), @PC_Value DECIMAL(18,2), @PC_CCY_Code VARCHAR(10)
AS
INSERT INTO dbo.TB_TransTruckDet (PC_NO, TC_NO, PC_WB_NO, PC_ShipperName, PC_ConsigneeName, PC_BeginCity_Name, PC_DestCity_Name,
        PC_InvoiceNumber, PC_GoodsName, PC_PCS, PC_PLT, PC_CTN, PC_QTY, PC_QTY_UNIT, PC_VOL, PC_VOL_WT, PC_WT, PC_NT, PC_CHG_WT,
        PC_Value, PC_CCY_Code)
VALUES (@PC_NO, @TC_NO, @PC_WB_NO, @PC_ShipperName, @PC_ConsigneeName, @PC_BeginCity_Name, @PC_DestCity_Name,
        @PC_InvoiceNumber, @PC_GoodsName, @PC_PCS, @PC_PLT, @PC_CTN, @PC_QTY, @PC_QTY_UNIT, @PC_VOL, @PC_VOL_WT, @PC_WT, @PC_NT,
        @PC_CHG_WT, @PC_Value, @PC_CCY_Code)
GO
-- one line of the PC: the booking and waybill it carries
CREATE PROCEDURE dbo.P_TB_TransTruckDet_Update
    @PC_NO VARCHAR(30), @TC_NO VARCHAR(30), @PC_WB_NO VARCHAR(30), @PC_ShipperName NVARCHAR(100),
    @PC_ConsigneeName NVARCHAR(100), @PC_BeginCity_Name NVARCHAR(50), @PC_DestCity_Name NVARCHAR(50),
    @PC_InvoiceNumber NVARCHAR(200), @PC_GoodsName NVARCHAR(200), @PC_PCS INT, @PC_PLT INT, @PC_CTN INT,
    @PC_QTY DECIMAL(18,3), @PC_QTY_UNIT NVARCHAR(10), @PC_VOL DECIMAL(18,3), @PC_VOL_WT DECIMAL(18,3), @PC_WT DECIMAL(18,3),
    @PC_NT DECIMAL(18,3), @PC_CHG_WT DECIMAL(18,3), @PC_Value DECIMAL(18,2), @PC_CCY_Code VARCHAR(10)
AS
UPDATE  dbo.TB_TransTruckDet
SET     PC_ShipperName = @PC_ShipperName, PC_ConsigneeName = @PC_ConsigneeName, PC_BeginCity_Name = @PC_BeginCity_Name,
        PC_DestCity_Name = @PC_DestCity_Name, PC_InvoiceNumber = @PC_InvoiceNumber, PC_GoodsName = @PC_GoodsName,
        PC_PCS = @PC_PCS, PC_PLT = @PC_PLT, PC_CTN = @PC_CTN, PC_QTY = @PC_QTY, PC_QTY_UNIT = @PC_QTY_UNIT, PC_VOL = @PC_VOL,
        PC_VOL_WT = @PC_VOL_WT, PC_WT = @PC_WT, PC_NT = @PC_NT, PC_CHG_WT = @PC_CHG_WT, PC_Value = @PC_Value,
        PC_CCY_Code = @PC_CCY_Code
WHERE   PC_NO = @PC_NO AND ISNULL(TC_NO, '') = ISNULL(@TC_NO, '') AND PC_WB_NO = @PC_WB_NO
GO
CREATE PROCEDURE dbo.P_TB_TransTruckDet_Delete
    @PC_NO VARCHAR(30)
AS
DELETE FROM dbo.TB_TransTruckDet WHERE PC_NO = @PC_NO
GO
CREATE PROCEDURE dbo.P_TB_TransTruck_Cost_ADD
    @PC_NO VARCHAR(30), @COST_CODE VARCHAR(20), @COST_Name NVARCHAR(20), @COST_Type VARCHAR(2), @COST_AMT DECIMAL(18,2),
    @COST_CCY VARCHAR(10), @COST_Rate DECIMAL(18,6), @COST_AMT_RMB DECIMAL(18,2), @COST_RMK NVARCHAR(200),
    @COST_OPT_CODE VARCHAR(20), @Recorder NVARCHAR(30), @RecordDate DATETIME, @Modifier NVARCHAR(30), @ModifyDate DATETIME
AS
INSERT INTO dbo.TB_TransTruck_Cost (PC_NO, COST_CODE, COST_Name, COST_Type, COST_AMT, COST_CCY, COST_Rate, COST_AMT_RMB,
        COST_RMK, COST_OPT_CODE, Recorder, RecordDate, Modifier, ModifyDate)
VALUES (@PC_NO, @COST_CODE, @COST_Name, @COST_Type, @COST_AMT, @COST_CCY, @COST_Rate, @COST_AMT_RMB,
        @COST_RMK, @COST_OPT_CODE, @Recorder, @RecordDate, @Modifier, @ModifyDate)
GO
-- one cost line of the PC, by its cost code
CREATE PROCEDURE dbo.P_TB_TransTruck_Cost_Update
    @PC_NO VARCHAR(30), @COST_CODE VARCHAR(20), @COST_Name NVARCHAR(20), @COST_Type VARCHAR(2), @COST_AMT DECIMAL(18,2),
    @COST_CCY VARCHAR(10), @COST_Rate DECIMAL(18,6), @COST_AMT_RMB DECIMAL(18,2), @COST_RMK NVARCHAR(200),
    @COST_OPT_CODE VARCHAR(20), @Recorder NVARCHAR(30), @RecordDate DATETIME, @Modifier NVARCHAR(30), @ModifyDate DATETIME
AS
UPDATE  dbo.TB_TransTruck_Cost
SET     COST_Name = @COST_Name, COST_Type = @COST_Type, COST_AMT = @COST_AMT, COST_CCY = @COST_CCY, COST_Rate = @COST_Rate,
        COST_AMT_RMB = @COST_AMT_RMB, COST_RMK = @COST_RMK, COST_OPT_CODE = @COST_OPT_CODE, Recorder = @Recorder,
        RecordDate = @RecordDate, Modifier = @Modifier, ModifyDate = @ModifyDate
WHERE   PC_NO = @PC_NO AND COST_CODE = @COST_CODE
GO
CREATE PROCEDURE dbo.P_TB_TransTruck_Cost_Delete
    @PC_NO VARCHAR(30)
AS
DELETE FROM dbo.TB_TransTruck_Cost WHERE PC_NO = @PC_NO
GO

-- procedures: payables
CREATE PROCEDURE dbo.P_T_AttemBlanceBill_AfterAudit
    @Bill_Code VARCHAR(20)
AS
-- 审核后生成应付跟进表：账单上派车单的运费（自营车取提成）与费用（类型<4），减管理费与其他扣款（RMB），按币种各一行
IF EXISTS (SELECT 1 FROM dbo.T_Balance_PayableInfoOfTrans WHERE BillNo = @Bill_Code)
    RETURN
DECLARE @PayDate DATETIME
SELECT  @PayDate = Bill_Year + '-' + Bill_Month + '-01'
FROM    dbo.T_AttemBlanceBill
WHERE   Bill_Code = @Bill_Code AND ISNULL(Bill_Year, '') <> ''
DECLARE @amt TABLE (CCY VARCHAR(10), AMT DECIMAL(18,2))
INSERT INTO @amt (CCY, AMT)
SELECT  PC_AMT_CCY, CASE WHEN Vehicle_Manage_Type LIKE '%自营%' THEN ISNULL(TiChengFee, 0) ELSE ISNULL(PC_AMT, 0) END
FROM    dbo.V_TransTruckInfo_PayForFee
WHERE   AP_NO = @Bill_Code
INSERT INTO @amt (CCY, AMT)
SELECT  c.COST_CCY, c.COST_AMT
FROM    dbo.TB_TransTruck_Cost c
        INNER JOIN dbo.TB_TransTruckInfo t ON t.PC_NO = c.PC_NO
WHERE   t.AP_NO = @Bill_Code AND c.COST_Type < '4'
INSERT INTO @amt (CCY, AMT)
SELECT  ISNULL(COST_CCY, 'RMB'), -COST_AMT FROM dbo.TB_TruckManageFee WHERE Bill_Code = @Bill_Code
INSERT INTO @amt (CCY, AMT)
SELECT  'RMB', -ISNULL(OtherDeductedFee, 0) FROM dbo.T_AttemBlanceBill WHERE Bill_Code = @Bill_Code
INSERT INTO dbo.T_Balance_PayableInfoOfTrans (BillNo, PayDate, CurrencyType, PayMoney, PayedMoney, RequestMoney)
SELECT  @Bill_Code, ISNULL(@PayDate, GETDATE()), CCY, SUM(AMT), 0, 0
FROM    @amt
WHERE   ISNULL(CCY, '') <> ''
GROUP BY CCY
HAVING  SUM(AMT) <> 0
GO

-- procedures: receivables, bookings
CREATE PROCEDURE dbo.P_TB_CustBookingDetail_ADD
    @BK_WB_NO VARCHAR(30),
    @BK_LINENO INT,
    @BK_OLD_NO VARCHAR(50),
    @BK_ITM_NO VARCHAR(50),
    @BK_ITM_NAME NVARCHAR(200),
    @BK_PO_NO VARCHAR(50),
    @BK_INV_NO VARCHAR(50),
    @BK_ITM_QTY DECIMAL(18,3),
    @BK_ITM_QTY_UNIT NVARCHAR(10),
    @BK_ITM_PRICE DECIMAL(18,4),
    @BK_ITM_AMT DECIMAL(18,2),
    @BK_ITM_CcyCode VARCHAR(10),
    @BK_ITM_PLT INT,
    @BK_ITM_CTN INT,
    @BK_ITM_WT DECIMAL(18,3),
    @BK_ITM_NT DECIMAL(18,3),
    @BK_ITM_VOL DECIMAL(18,3)
AS
INSERT INTO dbo.TB_CustBookingDetail (BK_WB_NO, BK_LINENO, BK_OLD_NO, BK_ITM_NO, BK_ITM_NAME, BK_PO_NO, BK_INV_NO, BK_ITM_QTY, BK_ITM_QTY_UNIT, BK_ITM_PRICE, BK_ITM_AMT, BK_ITM_CcyCode, BK_ITM_PLT, BK_ITM_CTN, BK_ITM_WT, BK_ITM_NT, BK_ITM_VOL)
VALUES (@BK_WB_NO, @BK_LINENO, @BK_OLD_NO, @BK_ITM_NO, @BK_ITM_NAME, @BK_PO_NO, @BK_INV_NO, @BK_ITM_QTY, @BK_ITM_QTY_UNIT, @BK_ITM_PRICE, @BK_ITM_AMT, @BK_ITM_CcyCode, @BK_ITM_PLT, @BK_ITM_CTN, @BK_ITM_WT, @BK_ITM_NT, @BK_ITM_VOL)
GO
CREATE PROCEDURE dbo.P_TB_CustBookingDetail_Update
    @BK_WB_NO VARCHAR(30),
    @BK_LINENO INT,
    @BK_OLD_NO VARCHAR(50),
    @BK_ITM_NO VARCHAR(50),
    @BK_ITM_NAME NVARCHAR(200),
    @BK_PO_NO VARCHAR(50),
    @BK_INV_NO VARCHAR(50),
    @BK_ITM_QTY DECIMAL(18,3),
    @BK_ITM_QTY_UNIT NVARCHAR(10),
    @BK_ITM_PRICE DECIMAL(18,4),
    @BK_ITM_AMT DECIMAL(18,2),
    @BK_ITM_CcyCode VARCHAR(10),
    @BK_ITM_PLT INT,
    @BK_ITM_CTN INT,
    @BK_ITM_WT DECIMAL(18,3),
    @BK_ITM_NT DECIMAL(18,3),
    @BK_ITM_VOL DECIMAL(18,3)
AS
UPDATE  dbo.TB_CustBookingDetail
SET     BK_OLD_NO = @BK_OLD_NO,
        BK_ITM_NO = @BK_ITM_NO,
        BK_ITM_NAME = @BK_ITM_NAME,
        BK_PO_NO = @BK_PO_NO,
        BK_INV_NO = @BK_INV_NO,
        BK_ITM_QTY = @BK_ITM_QTY,
        BK_ITM_QTY_UNIT = @BK_ITM_QTY_UNIT,
        BK_ITM_PRICE = @BK_ITM_PRICE,
        BK_ITM_AMT = @BK_ITM_AMT,
        BK_ITM_CcyCode = @BK_ITM_CcyCode,
        BK_ITM_PLT = @BK_ITM_PLT,
        BK_ITM_CTN = @BK_ITM_CTN,
        BK_ITM_WT = @BK_ITM_WT,
        BK_ITM_NT = @BK_ITM_NT,
        BK_ITM_VOL = @BK_ITM_VOL
WHERE   BK_WB_NO = @BK_WB_NO AND BK_LINENO = @BK_LINENO
GO
CREATE PROCEDURE dbo.P_TB_CustBookingDetail_Delete
    @BK_WB_NO VARCHAR(30)
AS
DELETE FROM dbo.TB_CustBookingDetail WHERE BK_WB_NO = @BK_WB_NO
GO
CREATE PROCEDURE dbo.P_TB_CustBookingPacking_ADD
    @BK_WB_NO VARCHAR(30),
    @BK_Line INT,
    @BK_PK_TYPE NVARCHAR(20),
    @BK_PLT_NO VARCHAR(50),
    @BK_PK_LH DECIMAL(18,3),
    @BK_PK_WH DECIMAL(18,3),
    @BK_PK_HH DECIMAL(18,3),
    @BK_PK_QTY INT,
    @BK_PK_VOL DECIMAL(18,3)
AS
INSERT INTO dbo.TB_CustBookingPacking (BK_WB_NO, BK_Line, BK_PK_TYPE, BK_PLT_NO, BK_PK_LH, BK_PK_WH, BK_PK_HH, BK_PK_QTY, BK_PK_VOL)
VALUES (@BK_WB_NO, @BK_Line, @BK_PK_TYPE, @BK_PLT_NO, @BK_PK_LH, @BK_PK_WH, @BK_PK_HH, @BK_PK_QTY, @BK_PK_VOL)
GO
CREATE PROCEDURE dbo.P_TB_CustBookingPacking_Update
    @BK_WB_NO VARCHAR(30),
    @BK_Line INT,
    @BK_PK_TYPE NVARCHAR(20),
    @BK_PLT_NO VARCHAR(50),
    @BK_PK_LH DECIMAL(18,3),
    @BK_PK_WH DECIMAL(18,3),
    @BK_PK_HH DECIMAL(18,3),
    @BK_PK_QTY INT,
    @BK_PK_VOL DECIMAL(18,3)
AS
UPDATE  dbo.TB_CustBookingPacking
SET     BK_PK_TYPE = @BK_PK_TYPE,
        BK_PLT_NO = @BK_PLT_NO,
        BK_PK_LH = @BK_PK_LH,
        BK_PK_WH = @BK_PK_WH,
        BK_PK_HH = @BK_PK_HH,
        BK_PK_QTY = @BK_PK_QTY,
        BK_PK_VOL = @BK_PK_VOL
WHERE   BK_WB_NO = @BK_WB_NO AND BK_Line = @BK_Line
GO
CREATE PROCEDURE dbo.P_TB_CustBookingPacking_Delete
    @BK_WB_NO VARCHAR(30)
AS
DELETE FROM dbo.TB_CustBookingPacking WHERE BK_WB_NO = @BK_WB_NO
GO

-- procedures: fleet, GPS
CREATE PROCEDURE dbo.P_TransVehicleInsuranceAudit @rowID INT, @userName NVARCHAR(30)
AS
UPDATE dbo.TB_TransVehicleInsurance SET Audit_Status = 'Y', Auditor = @userName, AuditDate = GETDATE() WHERE RowID = @rowID
GO
CREATE PROCEDURE dbo.P_TransVehicleInsuranceReAudit @rowID INT, @userName NVARCHAR(30)
AS
UPDATE dbo.TB_TransVehicleInsurance SET Audit_Status = 'N', Auditor = @userName, AuditDate = GETDATE() WHERE RowID = @rowID
GO

-- procedures: reports
-- money converted from one currency to another (RMB/HKD/USD or 人民币/港币/美元) at the month's rate, else the latest earlier one, else 1
CREATE FUNCTION dbo.getRateMoney_V2 (@FromCcy NVARCHAR(10), @ToCcy NVARCHAR(10), @Date VARCHAR(10), @Money DECIMAL(18,4))
RETURNS DECIMAL(18,4)
AS
BEGIN
    DECLARE @from NVARCHAR(10), @to NVARCHAR(10), @rate DECIMAL(18,6)
    SET @from = CASE @FromCcy WHEN 'RMB' THEN N'人民币' WHEN 'HKD' THEN N'港币' WHEN 'USD' THEN N'美元' ELSE @FromCcy END
    SET @to = CASE @ToCcy WHEN 'RMB' THEN N'人民币' WHEN 'HKD' THEN N'港币' WHEN 'USD' THEN N'美元' ELSE @ToCcy END
    IF ISNULL(@from, '') = '' OR @from = @to RETURN @Money
    SELECT TOP 1 @rate = Exchange_Rate FROM dbo.T_baseBalanceExchange_Rate
    WHERE Balance_Currency = @to AND Contract_Currency = @from AND Rate_Date <= LEFT(@Date, 7)
    ORDER BY Rate_Date DESC
    RETURN @Money * ISNULL(@rate, 1)
END
GO

-- procedures: generic
-- one page of a table or view, ordered by @OrderColumns; page count and row count out
CREATE PROCEDURE dbo.p_pagee
    @PageNo INT,
    @pageSize INT,
    @TableName NVARCHAR(1000),
    @OrderColumns NVARCHAR(200),
    @pagenum INT = NULL OUTPUT,
    @totalnum INT = NULL OUTPUT
AS
BEGIN
    DECLARE @sql NVARCHAR(2000), @first INT, @last INT
    SET @sql = N'SELECT @n = COUNT(*) FROM ' + @TableName
    EXEC sp_executesql @sql, N'@n INT OUTPUT', @n = @totalnum OUTPUT
    SET @pagenum = (@totalnum + @pageSize - 1) / @pageSize
    SET @first = (@PageNo - 1) * @pageSize + 1
    SET @last = @PageNo * @pageSize
    SET @sql = N'SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY ' + @OrderColumns + N') AS RowNo, T.* FROM '
        + @TableName + N' T) TT WHERE TT.RowNo BETWEEN @first AND @last'
    EXEC sp_executesql @sql, N'@first INT, @last INT', @first = @first, @last = @last
END
GO

