CREATE TABLE IF NOT EXISTS tab_utente (
    user_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    user_name VARCHAR(50) NOT NULL,
    user_password CHAR(32) NOT NULL,
    user_email VARCHAR(100),
    user_type INT NOT NULL
);

CREATE TABLE IF NOT EXISTS tab_anagrafica (
    user_name VARCHAR(50) NOT NULL
);

CREATE TABLE IF NOT EXISTS tab_modalita_servizi (
    Comune VARCHAR(100) NOT NULL,
    gestore_name VARCHAR(50) NOT NULL
);
