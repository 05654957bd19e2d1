-- Fixture for the SQL Server stand-in's tests: MariaDB database Student and its own user.
DROP DATABASE IF EXISTS Student;
CREATE DATABASE Student;
CREATE USER IF NOT EXISTS 'student'@'%' IDENTIFIED BY 'Student-pw1';
GRANT ALL ON Student.* TO 'student'@'%';
USE Student;
CREATE TABLE Student (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(50) NOT NULL, Fee DECIMAL(10,2), Born DATE);
CREATE TABLE Note (Body TEXT, Written DATETIME, Score DOUBLE);
DELIMITER //
CREATE PROCEDURE GetStudentName(IN StudentId INT, OUT StudentName VARCHAR(50))
BEGIN
  SELECT Name INTO StudentName FROM Student WHERE Id = StudentId;
END //
CREATE PROCEDURE sp_CountStudents(OUT Total INT)
BEGIN
  SELECT COUNT(*) INTO Total FROM Student;
END //
DELIMITER ;
