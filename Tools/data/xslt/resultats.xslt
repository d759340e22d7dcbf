<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <!-- Résultats d'une poule ou d'un tableau ("rep" : fichier des repêchages d'un tableau) -->
  <xsl:param name="rep" select="''"/>
  <xsl:param name="niveau" select="0"/>
  <xsl:key name="judoka" match="judokas/judoka" use="@ID"/>
  <xsl:template match="/export">
    <h4><xsl:value-of select="phase/@libelle"/></h4>
    <xsl:apply-templates select="combats"/>
    <xsl:if test="$rep != ''">
      <h4>Repêchages</h4>
      <xsl:apply-templates select="document($rep)/export/combats"/>
    </xsl:if>
  </xsl:template>
  <xsl:template match="combats">
    <table border="1" width="100%">
      <xsl:for-each select="combat">
        <tr>
          <td><xsl:value-of select="@reference"/></td>
          <xsl:for-each select="score">
            <td><xsl:value-of select="key('judoka', @judoka)/@nom"/><xsl:text> </xsl:text><xsl:value-of select="key('judoka', @judoka)/@prenom"/></td>
            <td><xsl:value-of select="@score"/></td>
          </xsl:for-each>
          <td><xsl:value-of select="key('judoka', @vainqueur)/@nom"/></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
